/// <summary>
/// States of a room slot. Their integer values OPEN=0, HUMAN=1, CPU=2 and CLOSED=3 are what
/// RoomParticipant sends as SlotType.
/// </summary>
public enum SlotState
{
	OPEN,
	HUMAN,
	CPU,
	CLOSED
}
