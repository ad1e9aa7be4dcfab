/// <summary>
/// Slot states of a lobby table as the server sends them in `SlotState`; the values are those of
/// `SlotState` (OPEN=0, HUMAN=1, CPU=2, CLOSED=3): a waiting slot is open, an occupied one holds a
/// human and a locked one is closed.
/// </summary>
public enum SlotStates
{
	Waiting = 0,
	Occupied = 1,
	Locked = 3
}
