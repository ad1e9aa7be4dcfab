/// <summary>
/// Player phases in declared order: NOTHING, two reinforcement kinds, ATTACK, MOVING_TROOPS,
/// FORTIFY, CARDS and END_TURN.
/// </summary>
public enum PlayerPhase
{
	NOTHING, REINFORCEMENTS, CONTINENT_REINFORCEMENTS, ATTACK, MOVING_TROOPS, FORTIFY, CARDS, END_TURN
}
