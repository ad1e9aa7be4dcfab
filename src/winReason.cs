/// <summary>
/// How the winner of a finished game won: by leaving no other player alive, or by completing the
/// secret objective.
/// </summary>
public enum winReason
{
	ELIMINATION,
	OBJECTIVE
}
