/// <summary>
/// Secret objective ids, saved and sent as plain ints in `objectiveId`. Territory objectives are 1
/// to 9; destroy objectives are 10 + the target's colorId (0 red to 5 purple), which is how
/// ObjectiveManager picks and reads them.
/// </summary>
public class ObjectiveId
{
	public const int OBJECTIVE1 = 1;
	public const int OBJECTIVE2 = 2;
	public const int OBJECTIVE3 = 3;
	public const int OBJECTIVE4 = 4;
	public const int OBJECTIVE5 = 5;
	public const int OBJECTIVE6 = 6;
	public const int OBJECTIVE7 = 7;
	public const int OBJECTIVE8 = 8;
	public const int OBJECTIVE9 = 9;
	public const int DESTROY_RED_PLAYER = 10;
	public const int DESTROY_WHITE_PLAYER = 11;
	public const int DESTROY_GREEN_PLAYER = 12;
	public const int DESTROY_YELLOW_PLAYER = 13;
	public const int DESTROY_BLACK_PLAYER = 14;
	public const int DESTROY_PURPLE_PLAYER = 15;
}
