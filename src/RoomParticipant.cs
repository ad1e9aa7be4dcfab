/*
 * Drives one slot of a lobby room. Outside code calls setOpen, setHuman, setCPU or setClosed to
 * draw the slot and record its state in ss, and the hover and click handlers read ss back. Each
 * setter fetches CreateRoomViewController.Instance when crvc is unset, so the sprites can be drawn
 * before Start has run. A click sends a Hashtable command through Online.Send: a non-owner joins
 * an open slot, while the room owner cycles the slot's type, subject to premium checks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RoomParticipant : MonoBehaviour {
	public string PlayerId;
	public Text playerName;
	public Image backgroundToTint;
	public GameObject localPlayerImg;
	public GameObject localPlayerBackground;
	/// <summary>
	/// The slot's current state; the setters write it, and onHover, offHover, ChangeAdminSlot and
	/// click choose their behaviour from it.
	/// </summary>
	public SlotState ss;
	public Image mainImg;
	public LobbyRoom lobbyRoom;
	public CreateRoomViewController crvc;

	/// <summary>
	/// Slot index. Positions 0 to 5 pick the tint colour and the bot name, and positions 4 and 5
	/// need premium to change.
	/// </summary>
	public int position = 0;

	public GameObject open;
	public GameObject available;

	public GameObject textBackground;

	public Image bg;
	public Image icon;

	/// <summary>
	/// Tints both backgrounds by position, and marks the slot at position 0 as the local player's
	/// unless the options screen is still waiting for the main lobby.
	/// </summary>
	void Start () {
		if(crvc == null)
			crvc = CreateRoomViewController.Instance;
		
		backgroundToTint.color = ColorManager.getColor (position);
		bg.color = ColorManager.getColor (position);
		if (!OnlineGameOptionsViewController.Instance.waitingForMainLobby && position == 0)
			setPlayerLocal ();
	}

	/// <summary>
	/// Shows the highlighted sprite variant for HUMAN, CPU and CLOSED slots; an OPEN slot keeps its
	/// sprite. offHover restores the plain sprites.
	/// </summary>
	public void onHover()
	{
		switch (ss) {
		case SlotState.HUMAN:
			mainImg.sprite = crvc.joinPr;
			break;
		case SlotState.CPU:
			mainImg.sprite = crvc.PcPr;
			break;
		case SlotState.CLOSED:
			mainImg.sprite = crvc.closedPr;
			break;
		}
	}

	public void offHover()
	{
		switch (ss) {
		case SlotState.HUMAN:
			mainImg.sprite = crvc.join;
			break;
		case SlotState.CPU:
			mainImg.sprite = crvc.Pc;
			break;
		case SlotState.CLOSED:
			mainImg.sprite = crvc.closed;
			break;
		}
	}

	/// <summary>
	/// Owner path: works out the next state in the cycle OPEN to CPU to CLOSED to OPEN; a HUMAN
	/// slot keeps the default target CLOSED. The target only decides which premium alerts fire,
	/// because the message carries just the command name and the slot index. Non-owners go through
	/// click instead.
	/// </summary>
	public void ChangeAdminSlot (){
		if (lobbyRoom.isLocalOwner) {
			SlotState target = SlotState.CLOSED;
			switch (ss) {
			case SlotState.OPEN:
				target = SlotState.CPU;
				break;
			case SlotState.CPU:
				target = SlotState.CLOSED;
				break;
			case SlotState.CLOSED:
				target = SlotState.OPEN;
				break;
			}

			// The checks run in this order, so a locked slot at position 4 or 5 stops the action
			// before the kick and close checks are reached.
			if (!Premium.HasPremium () && (position == 4 || position == 5)) {
				MiniAlertViewController.Instance.Show (Localization.Instance.Localize ("OnlyVIPCanUnlock"));
				return;
			}

			if (!Premium.HasPremium () && ss == SlotState.HUMAN) 
			{
				MiniAlertViewController.Instance.Show (Localization.Instance.Localize ("OnlyVIPCanKick"));
				return;
			}

			// Without premium, closing is not refused but turned into OPEN. Example: a CPU slot at
			// position 2 would become CLOSED, so the alert shows and the target becomes OPEN.
			if (!Premium.HasPremium () && target == SlotState.CLOSED) 
			{
				MiniAlertViewController.Instance.Show (Localization.Instance.Localize ("OnlyVIPCanClose"));
				target = SlotState.OPEN;
			}
			

			AudioManager.instance.ForcePlaySfx("snd_button");
			Hashtable param = new Hashtable();
			param.Add("Command","ChangeAdminSlot");
			param.Add("SlotIdx",position);
			Online.Send(param);
		} else {
			click ();
		}
	}

	/// <summary>
	/// A non-owner can only join an OPEN slot. The join sends the room id "matchLobby_" plus the
	/// room number, this slot's position, and the name and id stored in PlayerPrefs. The owner gets
	/// the same cycle and premium checks as ChangeAdminSlot, then sends ChangeSlotType.
	/// </summary>
	public void click()
	{
		AudioManager.instance.ForcePlaySfx("snd_button");
		if (!lobbyRoom.isLocalOwner) {
			if (ss == SlotState.OPEN) {
				Hashtable param = new Hashtable();
				param.Add("Command","JoinRoom");
				param.Add("RoomId","matchLobby_" + lobbyRoom.roomNumber);
				param.Add("Data",new Hashtable{
					{"Slot",position},
					{"Username",PlayerPrefs.GetString("PlayerName")},
					{"UserId",PlayerPrefs.GetString("PlayerID")}
				});
				Online.Send(param);
				OnlineGameOptionsViewController.Instance.ShowOnlineAd();
				OnlineGameOptionsViewController.Instance.ShowCreateRoomButtons ();
			}
		} else {
			SlotState target = SlotState.CLOSED;
			switch (ss) {
			case SlotState.OPEN:
				target = SlotState.CPU;
				break;
			case SlotState.CPU:
				target = SlotState.CLOSED;
				break;
			case SlotState.CLOSED:
				target = SlotState.OPEN;
				break;
			}

			if (!Premium.HasPremium () && (position == 4 || position == 5)) {
				MiniAlertViewController.Instance.Show (Localization.Instance.Localize ("OnlyVIPCanUnlock"));
				return;
			}

			if (!Premium.HasPremium () && ss == SlotState.HUMAN) 
			{
				MiniAlertViewController.Instance.Show (Localization.Instance.Localize ("OnlyVIPCanKick"));
				return;
			}

			if (!Premium.HasPremium () && target == SlotState.CLOSED) 
			{
				MiniAlertViewController.Instance.Show (Localization.Instance.Localize ("OnlyVIPCanClose"));
				target = SlotState.OPEN;
			}

			Hashtable param = new Hashtable();
			param.Add("Command","ChangeSlotType");
			// The enum is sent as an int, so the declared order of SlotState matters. Example: a
			// premium owner clicking a HUMAN slot keeps the target CLOSED and sends 3, which kicks
			// the player.
			param.Add("SlotType",(int)target);
			param.Add("SlotIdx",position);
			Online.Send(param);
		}
	}

	/// <summary>
	/// Hides the tint, the icon and both open markers, and shows the localized "Closed" label in a
	/// brownish colour.
	/// </summary>
	public void setClosed()
	{
		if(crvc == null)
			crvc = CreateRoomViewController.Instance;
		
		ss = SlotState.CLOSED;
		bg.gameObject.SetActive (false);
		icon.gameObject.SetActive (false);
		mainImg.sprite = crvc.closed;
		playerName.text = Localization.Instance.Localize ("Closed");
		playerName.color = new Color (0.73f, 0.39f, 0.25f, 1f);
		available.SetActive (false);
		open.SetActive (false);
	}

	/// <summary>
	/// The owner sees the "open" marker and other players see the "available" marker. The name is
	/// cleared, and mainImg keeps whatever sprite it had before.
	/// </summary>
	public void setOpen(bool isLocalOwner)
	{
		if(crvc == null)
			crvc = CreateRoomViewController.Instance;
		
		ss = SlotState.OPEN;
		bg.gameObject.SetActive (true);
		icon.gameObject.SetActive (true);
		icon.sprite = crvc.PlusIcon;
		playerName.color = new Color (0.96f, 0.88f, 0.78f, 1f);
		playerName.text = string.Empty;
		if (isLocalOwner) {
			open.SetActive (true);
			available.SetActive (false);
		} else {
			open.SetActive (false);
			available.SetActive (true);
		}
	}

	public void setCPU()
	{
		if(crvc == null)
			crvc = CreateRoomViewController.Instance;
		
		ss = SlotState.CPU;
		playerName.color = new Color (0.96f, 0.87f, 0.78f);
		bg.gameObject.SetActive (false);
		icon.gameObject.SetActive (false);
		mainImg.sprite = crvc.Pc;
		// The name comes from getText, which returns null when the position is outside 0 to 5.
		playerName.text = getText ();
		available.SetActive (false);
		open.SetActive (false);
	}

	public void setHuman(string name)
	{
		if(crvc == null)
			crvc = CreateRoomViewController.Instance;
		
		mainImg.sprite = crvc.join;
		ss = SlotState.HUMAN;
		bg.gameObject.SetActive (true);
		icon.gameObject.SetActive (true);
		icon.sprite = crvc.SwordsIcon;
		playerName.text = name;
		available.SetActive (false);
		open.SetActive (false);
	}

	public void SetPlayerId(string Id){
		PlayerId = Id;
	}

	/// <summary>
	/// Maps positions 0 to 5 to the localization keys BotName0 to BotName5; any other position
	/// returns null.
	/// </summary>
	private string getText(){
		switch (position) {
			case 0:
				return Localization.Instance.Localize("BotName0");
			case 1:
				return Localization.Instance.Localize("BotName1");
			case 2:
				return Localization.Instance.Localize("BotName2");
			case 3:
				return Localization.Instance.Localize("BotName3");
			case 4:
				return Localization.Instance.Localize("BotName4");
			case 5:
				return Localization.Instance.Localize("BotName5");
			default:
				return null;
		}
	}

	/// <summary>
	/// Tints the local-player marker with the slot's colour and hides the owner's "open" marker.
	/// </summary>
	public void setPlayerLocal(){
		localPlayerImg.SetActive (true);
		localPlayerBackground.SetActive (true);
		localPlayerImg.GetComponent<Image> ().color = ColorManager.getColor (position);
		open.SetActive (false);
		playerName.color = new Color (0.96f, 0.87f, 0.78f);
	}

	public void unsetPlayerLocal(){
		localPlayerImg.SetActive (false);
		localPlayerBackground.SetActive (false);
		playerName.color = new Color (0.81f, 0.6f, 0.27f);
	}
}
