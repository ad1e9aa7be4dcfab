/*
 * Shows one lobby room from a state hashtable. UpdateMatchState sets the game-type, rotation and
 * turn icons and writes the room number. It then applies each slot entry to the participant widget
 * at the same index. Last, it passes the data and the number of occupied slots to
 * CreateRoomViewController. Previous and Begin only pass button presses on to that controller, and
 * Previous also passes isLocalOwner.
 */
using UnityEngine;
using System.Collections;

public class LobbyRoom : MonoBehaviour {

	public UnityEngine.UI.Text RoomNumberText;
	public UnityEngine.UI.Text GameTypeDescription;
	public int roomNumber;
	public bool isLocalOwner;
	public bool alreadyChecked;
	/// <summary>
	/// Matched to the Slots list by index: slot i drives participants[i]. The array must have at
	/// least as many entries as the data has slots, or the loop throws.
	/// </summary>
	public RoomParticipant[] participants;
	public GameObject objetiveDestructionIcon;
	public GameObject withoutObjetiveDestructionIcon;
	public GameObject objetiveDestructionBackground;
	public GameObject blueRotationBackground;
	public GameObject redRotationBackground;
	public GameObject withoutRotationIcon;
	public GameObject withRotationIcon;
	public GameObject blueTurnBackground;
	public GameObject redTurnBackground;
	public GameObject singleTurnIcon;
	public GameObject doubleTurnIcon;

	public void UpdateMatchState(System.Collections.Hashtable data)
	{
		// Numbers are read through ToString and int.Parse, so any boxed number that prints as a
		// plain integer works. A missing key or non-numeric text throws before any widget changes.
		if (int.Parse (data["GameType"].ToString()) == (int)GameType.OBJECTIVE_GAME_TYPE) {
			GameTypeDescription.text = Localization.Instance.Localize ("SecObj");
			blueRotationBackground.SetActive(false);
			blueTurnBackground.SetActive(false);
			redRotationBackground.SetActive(true);
			redTurnBackground.SetActive(true);
			objetiveDestructionBackground.SetActive(true);
			// Read only for objective games; the other branch never looks up this key.
			bool includeDestructionObjetives = bool.Parse (data ["IncludeDestructionObjetives"].ToString ());
			withoutObjetiveDestructionIcon.SetActive(!includeDestructionObjetives);
			objetiveDestructionIcon.SetActive(includeDestructionObjetives);
		}
		else {
			GameTypeDescription.text = Localization.Instance.Localize ("GlobalDom");
			blueRotationBackground.SetActive(true);
			blueTurnBackground.SetActive(true);
			redRotationBackground.SetActive(false);
			redTurnBackground.SetActive(false);
			objetiveDestructionBackground.SetActive(false);
		}
		// Each icon shows only for its own enum value, so a value that matches neither hides both
		// icons.
		withoutRotationIcon.SetActive(int.Parse (data ["RotationType"].ToString()) == (int)RotationType.NO_ROTATION_TYPE);
		withRotationIcon.SetActive(int.Parse (data ["RotationType"].ToString()) == (int)RotationType.CLASSIC_ROTATION_TYPE);
		singleTurnIcon.SetActive(int.Parse (data["TurnType"].ToString()) == (int)TurnType.DIGITAL_TURN_TYPE);
		doubleTurnIcon.SetActive(int.Parse (data["TurnType"].ToString()) == (int)TurnType.CLASSIC_TURN_TYPE);
		// Drops the lobby prefix for display, so "matchLobby_42" shows as "42".
		RoomNumberText.text = data["RoomId"].ToString().Replace("matchLobby_",string.Empty);
		ArrayList players = data ["Slots"] as ArrayList;
		int position = 0;
		// Counts only HUMAN and CPU slots. For example, [HUMAN, CPU, OPEN, CLOSED] gives 2.
		int occupiedSlots = 0;
		foreach (System.Collections.Hashtable slot in players) {
			int slotState = int.Parse (slot["SlotState"].ToString());
			switch(slotState)
			{
			case (int)SlotState.OPEN:
				participants[position].unsetPlayerLocal();
				participants[position].setOpen(isLocalOwner);
				break;
			case (int)SlotState.HUMAN:
				string userName = slot["Username"].ToString();
				participants[position].SetPlayerId(slot["UserId"].ToString());
				// A slot counts as local when its username equals the name saved under PlayerName.
				// Every other case clears the local marker, so a reused widget does not keep it.
				if (userName == PlayerPrefs.GetString("PlayerName"))
				{
					participants[position].setPlayerLocal();
				}
				else
				{
					participants[position].unsetPlayerLocal();
				}
				occupiedSlots = occupiedSlots + 1;
				participants[position].setHuman(userName);
				break;
			case (int)SlotState.CPU:
				participants[position].setCPU();
				participants[position].unsetPlayerLocal();
				occupiedSlots = occupiedSlots + 1;
				break;
			case (int)SlotState.CLOSED:
				participants[position].unsetPlayerLocal();
				participants[position].setClosed();
				break;
			// Unknown slot states are shown the same way as CLOSED.
			default:
				participants[position].unsetPlayerLocal();
				participants[position].setClosed();
				break;
			}
			position = position + 1;
		}
		// Called once, after every slot is applied, so the controller gets the final count.
		CreateRoomViewController.Instance.UpdateMatchState (data, occupiedSlots);
	}

	public void Previous()
	{
		CreateRoomViewController.Instance.Previous (isLocalOwner);
	}

	public void Begin()
	{
		CreateRoomViewController.Instance.Begin ();
	}
}
