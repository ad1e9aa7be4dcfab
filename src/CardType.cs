/// <summary>
/// Four card kinds, in declared order: SHIP, CANNON, BALOON and JOKER.
/// </summary>
public enum CardType
{
	SHIP, CANNON, BALOON, JOKER
}
