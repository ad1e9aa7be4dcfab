/*
 * Runs the online lobby screen. A coroutine asks the server for the match lobby list once a
 * second. Update reads at most one incoming message per frame and branches on its "Command" field.
 * UI actions send requests and set flags such as waitingForMainLobby or leavingAutomatchQueue, and
 * those flags decide what the next JoinRoomSuccess reply does. The latest lobby list is kept in
 * roomList: QuickMatch picks a table from it, and UpdateRooms syncs the LobbyRoom children of
 * roomsContainer with it. While the socket is closed, Update retries the connection on a
 * countdown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BestHTTP.WebSocket;
using DorvaVia;

public class OnlineGameOptionsViewController : MonoBehaviour
{
	public GameObject searchingAutoMatch;
	public GameObject autoMatchFound;
	public GameObject lobbyRooms;
	public GameObject createRoomPanel;
	public GameObject roomCreatedPanel;
	public GameObject darkBackground;
	public GameObject youDontHavePermissionPanel;
	public GameObject roomsContainer;
	public List<LobbyRoom> RoomsList;
	public GameObject lobbyRoomPrefab;
	public GameObject createLobbyRoomPrefab;
	public Button seeRooms;
	public Button help;
	public Text roomsAvailable;
	public Text roomsPlaying;
	public Text userName;
	public Text gamesInProgress;

	public bool leavingAutomatchLobby;
	public bool waitingForLobbyCreation;
	public bool waitingForMainLobby;

	public NativeAdGui nativeadPopUp;
	public GameObject NativeAdPopUPGameobject;
	public GameObject spinner;

	public GameObject[] ChangeColorButton;
	public GameObject createRoomButton;
	public GameObject quickMatchButton;
	public GameObject previousButton;
	public GameObject beginButton;
	public GameObject dontRooms;

	private bool showedOnlineAd;

	private bool leavingAutomatchQueue;
	private bool waitingForAutoMatchLobbyCreation;
	private ArrayList roomList;

    private float reconnectAgainDelay;
    private int reconnectAttempts;
    private bool wasDisconected;

    public GameObject quickMatchPopUp;
    public GameObject titleLobby;

    /// <summary>
    /// Searches the scene with FindObjectOfType on every access, so it returns null when no
    /// instance is loaded and costs a scene search each time.
    /// </summary>
    public static OnlineGameOptionsViewController Instance
    {
        get { return FindObjectOfType(typeof(OnlineGameOptionsViewController)) as OnlineGameOptionsViewController; }
    }

	/// <summary>
	/// The lobby title is hidden when the main camera's aspect is approximately 4:3.
	/// </summary>
	void Start()
	{	if (Mathf.Approximately(Camera.main.aspect, (4.0f/3.0f)))
			titleLobby.SetActive(false);

		if (PublicityController.Instance.UseAds())
			LoadLobbyNativeAd();

		RoomsList = new List<LobbyRoom>();
		StartCoroutine(PollMatchLobbyList());
		// The handler is attached before the request is made so the reply is caught;
		// PlayerRankingCallBack detaches itself on its first call.
		ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull += PlayerRankingCallBack;
		ElvitroManager.tournamentServices.RetrievePlayerRankingInTournament(PlayerPrefs.GetString("MonthlyTournament"), Singleton<UserData>.instance.GetUser().id);

        // HandleDisconnect only raises wasDisconected; OnDestroy detaches it again.
        Online.online.websocket.OnError += HandleDisconnect;
    }

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Back();
		}

		// GetMessage is called once per frame, so at most one server message is handled each
		// Update.
		string msg = Online.GetMessage();
		if (msg != null)
		{
			Hashtable ht = msg.hashtableFromJson();
			string command = ht ["Command"] as string;

            if (!msg.Contains("Pong") && !msg.Contains("Ping"))
                Debug.Log(">>>>>> " + msg);
			// A Ping is answered at once with a message holding only "Command": "Pong".
			if(command == "Ping"){
				ht = new Hashtable();
				ht.Add ("Command", "Pong");
				Online.Send(ht);
				
			}else if(command.Equals("JoinRoomSuccess")){

				// Only the first set flag, in this order, is acted on for a given reply; the
				// others stay as they are for later replies.
				if(leavingAutomatchQueue){

					leavingAutomatchQueue = false;
					searchingAutoMatch.SetActive(false);
				}
				else if (waitingForMainLobby)
				{
					waitingForMainLobby = false;
					lobbyRooms.SetActive(true);
				}
				else if (waitingForLobbyCreation)
				{
					waitingForLobbyCreation = false;
					CreateRoomViewController.Instance.MatchCreated();
					// SeeRooms sets waitingForMainLobby again, so the next JoinRoomSuccess reopens
					// the room list.
					SeeRooms();
				}
				else if(waitingForAutoMatchLobbyCreation){

					waitingForAutoMatchLobbyCreation = false;
					SeeRooms();
				}
				else if(leavingAutomatchLobby){
					Debug.Log("leavingAutomatchLobby");

					CreateRoomViewController.Instance.RoomCreated.SetActive(false);
					lobbyRooms.SetActive(true);
				}
			}else if (command == "AutomatchFound"){

				searchingAutoMatch.SetActive(false);
				autoMatchFound.SetActive(true);
			}else if (command == "StartMatch"){

				// Clears the "Player0DeadOnline" to "Player5DeadOnline" keys to 0, one per seat,
				// before the match data is handed to Data.
				for (int i = 0; i < 6; i++){
					PlayerPrefs.SetInt("Player"+i+"DeadOnline", 0);
				}
				Data.Instance.SetOnlineAndStart (ht["MatchId"].ToString (), ht["Game"] as Hashtable);

			}else if(command.Equals("AutomatchCanceled")){

				// When KeepSearching is true the player goes back to the searching view. Otherwise
				// the alert's callback leaves the queue by joining the no-man's-land room.
				bool keepSearching = bool.Parse(ht["KeepSearching"].ToString());

				if(keepSearching){

					searchingAutoMatch.SetActive(true);
					autoMatchFound.SetActive(false);
					MiniAlertViewController.Instance.Show(Localization.Instance.Localize("CancelledDueToUnconfirmedPlayers"));

				}else{

					autoMatchFound.SetActive(false);

					AlertViewController.Instance.Show(Localization.Instance.Localize("RemovedDueToUnconfirmation"), LeaveAutomatchQueue);
				}

			}else if (command == "UpdateMatchState"){

				// The match stays open if any occupied slot belongs to AdminId. For example, with
				// slots [Occupied "a", Waiting] and admin "a" the method returns. That return
				// exits the whole Update, so the reconnect check below is skipped for that frame.
				Hashtable matchState = ht["MatchState"] as Hashtable;
				string adminId = matchState["AdminId"].ToString();
				ArrayList slots = matchState["Slots"] as ArrayList;

				for(int i = 0; i < slots.Count; i++){
					Hashtable slot = (Hashtable)slots[i];

					int slotState = int.Parse(slot["SlotState"].ToString());

					if(slotState == (int)SlotStates.Occupied){

						string userId = slot["UserId"].ToString();

						if(userId.Equals(adminId)){

							return;
						}
					}
				}

				// No occupied slot holds the admin, so the player is moved to the no-man's-land
				// room and told the match closed.
				ht = new Hashtable ();
				ht.Add("Command", "JoinRoom");
				ht.Add("RoomId", Online.NO_MANS_LAND_ID);
				Online.Send(ht);

				AlertViewController.Instance.Show(Localization.Instance.Localize("MatchClosed"));

			}else if(command == "MatchLobbyList"){

				// The list is stored even while the lobby panel is hidden, so QuickMatch can use
				// it; the UI is rebuilt only while lobbyRooms is active.
				roomList = (ArrayList) ht["List"];
				gamesInProgress.text = ht["OpenMatchesCount"].ToString();

				if(lobbyRooms.activeSelf)
					UpdateRooms(roomList);
			}
		}



        // reconnectAgainDelay starts at 0, so the first Reconnect happens on the first frame the
        // socket is seen closed; after that, attempts are 5 seconds apart. A null websocket takes
        // the else branch.
        if (Online.Instance.websocket != null && !Online.Instance.websocket.IsOpen)
        {
            reconnectAgainDelay -= Time.deltaTime;
            if (reconnectAgainDelay <= 0)
            {
                Reconnect();
            }
        }
        else
        {
            // After an error and a reopened socket, the create-room view is told to move on once.
            if (wasDisconected)
            {
                wasDisconected = false;
                CreateRoomViewController.Instance.Next();
            }
        }
	}


    /// <summary>
    /// Disconnects before connecting again. The attempt counter is only written to the log.
    /// </summary>
    private void Reconnect()
    {
        Online.Disconnect();
        Online.Connect();
        reconnectAttempts++;
        reconnectAgainDelay = 5;
        Debug.Log("Reconnecting... (" + reconnectAttempts + " attempts)");
    }


    public OnlineGameOptionsViewController()
    {
    }

    void OnDestroy()
    {
        if (Online.online.websocket != null)
            Online.online.websocket.OnError -= HandleDisconnect;
    }

    private void OnApplicationQuit()
    {

        // Leaves whatever room the player is in by joining the no-man's-land room, as Back does.
        Hashtable ht = new Hashtable();

        ht.Add("Command", "JoinRoom");
        ht.Add("RoomId", Online.NO_MANS_LAND_ID);

        Online.Send(ht);

        //create room buttons

        ShowCreateRoomButtons();
    }

    void LoadLobbyNativeAd()
    {
        // Any exception from the ad setup is logged, so Start goes on to the polling and ranking
        // requests.
        try
        {
            PublicityController.Instance.ShowPublicity(PlayerPrefs.HasKey("fnaOnline"), PlacementsEnum.ONLINE_ROOMS, "Online Match Config");
            NativeAdManager.instance.SetPreferedPopUp(PlacementsEnum.ONLINE_ROOMS, nativeadPopUp);
            NativeAdManager.instance.Preload(PlacementsEnum.ONLINE_ROOMS, "Online Match Config", false, true);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// The ranking list is ignored; the only effect is removing this handler.
    /// </summary>
    private void PlayerRankingCallBack(List<PlayerInRanking> playerList)
	{
		ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= PlayerRankingCallBack;
	}

    #region Poll

    private void HandleDisconnect(WebSocket webSocket, Exception ex)
    {
        wasDisconected = true;
    }

    /// <summary>
    /// Keeps sending GetMatchLobbyList once a second for as long as the coroutine runs. The replies
    /// arrive as MatchLobbyList in Update.
    /// </summary>
    IEnumerator PollMatchLobbyList()
	{
		while (true)
		{
			Hashtable ht = new Hashtable();
			ht.Add("Command", "GetMatchLobbyList");
			Online.Send(ht);

			yield return new WaitForSeconds(1);
		}
    }

    #endregion


    #region UI EVENTS

    /// <summary>
    /// Always leaves the current room first. If a create-room or room-created panel is open, it
    /// returns to the room list; otherwise it shows the spinner and loads the Menu scene
    /// asynchronously.
    /// </summary>
    public void Back()
	{
		Hashtable ht = new Hashtable();

		ht.Add("Command", "JoinRoom");
		ht.Add("RoomId", Online.NO_MANS_LAND_ID);

		Online.Send(ht);

		ShowCreateRoomButtons();

		AudioManager.instance.PlaySfx("snd_back");

		if (this.createRoomPanel.activeInHierarchy || this.roomCreatedPanel.activeInHierarchy)
		{
			lobbyRooms.SetActive(true);
			createRoomPanel.SetActive(false);
			this.roomCreatedPanel.SetActive(false);

			waitingForMainLobby = false;
		}
		else
		{
			spinner.SetActive(true);
			SceneManager.LoadSceneAsync("Menu");
		}

	}

	/// <summary>
	/// Nothing happens until the first lobby list has arrived. The method then keeps the tables
	/// with a waiting seat and the most seats held by others, prefers the classic turn and rotation
	/// tables among them, and joins a random one. If no table qualifies, premium players open room
	/// creation and others get the quick-match popup.
	/// </summary>
	public void QuickMatch()
	{
		Debug.Log("QuickMatch");
		AudioManager.instance.PlaySfx("snd_button");
		if(roomList == null)
			return;

		ArrayList openMatches = new ArrayList();

			// Lookup for matches with those settings
			int mostPlayers = 0;
			// Counts seats taken by other players, occupied or locked, and keeps every table tied
			// for the highest count among those with a waiting seat. With counts 2, 3, 3 the last
			// two are kept.
			foreach (Hashtable ht in roomList)
			{
				// openSlots also counts held seats whose UserId is null; seats held by this
				// player's own PlayerID are not counted.
				int openSlots = 0;
				bool waitingSlot = false;

				foreach (Hashtable slot in ht["Slots"] as ArrayList)
				{
					if (int.Parse(slot["SlotState"].ToString()) == (int)SlotStates.Occupied
					    || int.Parse(slot["SlotState"].ToString()) == (int)SlotStates.Locked)
					{
						// No es tuyo
						if (slot["UserId"] == null ||
						    (slot["UserId"] != null &&
						    !slot["UserId"].ToString().Equals(PlayerPrefs.GetString("PlayerID"))))
						{
							openSlots++;
						}
					}
					else if (int.Parse(slot["SlotState"].ToString()) == (int)SlotStates.Waiting)
						waitingSlot = true;
				}

				if (!waitingSlot)
					continue;

				// mostPlayers starts at 0, so if every candidate table has no held seats, all of
				// them are kept.
				if (mostPlayers < openSlots)
				{
					mostPlayers = openSlots;

					openMatches = new ArrayList();
					openMatches.Add(ht);
				}
				else if (mostPlayers == openSlots)
				{
					openMatches.Add(ht);
				}
			}

		ArrayList justOptionalRules = new ArrayList();
		foreach(Hashtable ht in openMatches)
		{
			if(int.Parse(ht["TurnType"].ToString()) == (int)TurnType.CLASSIC_TURN_TYPE && int.Parse(ht["RotationType"].ToString()) == (int)RotationType.CLASSIC_ROTATION_TYPE)
			{
				justOptionalRules.Add(ht);
			}
		}

		// Falls back to all candidates when none uses classic turn and rotation.
		ArrayList finalRoomList = justOptionalRules.Count != 0 ? justOptionalRules : openMatches;
		
		if (0 < finalRoomList.Count)
		{
			Hashtable selected = (Hashtable)finalRoomList[UnityEngine.Random.Range(0, finalRoomList.Count)];

			string roomId = selected["RoomId"].ToString();
			ArrayList Slots = selected["Slots"] as ArrayList;
			// slot is the index sent to the server; for Slots [Occupied, Locked, Waiting] it is 2
			// when the join is sent.
			int slot = 0;

			foreach (Hashtable slotState in Slots)
			{
				if (int.Parse(slotState["SlotState"].ToString()) == (int)SlotStates.Waiting)
				{
					Hashtable ht = new Hashtable();
					ht.Add("Command", "JoinRoom");
					ht.Add("RoomId", roomId);
					ht.Add("Data", new Hashtable
					       {
						{ "Slot", slot},
						{ "Username", PlayerPrefs.GetString("PlayerName")},
						{ "UserId", PlayerPrefs.GetString("PlayerID")},
					});

					Online.Send(ht);

					SeeRooms();

					ShowOnlineAd();

					float roomHeight = lobbyRooms.GetComponent<RectTransform>().rect.height;
					float RoomMargin = roomsContainer.GetComponent<VerticalLayoutGroup>().spacing;
					int pos = roomList.IndexOf(selected);

					// The list is scrolled to the table's index: with height 100, spacing 10 and
					// index 3, y becomes 110 * 3 - 10 = 320.
					float calcPos = ((roomHeight + RoomMargin) * pos) - RoomMargin;
					roomsContainer.transform.position = new Vector3(roomsContainer.transform.position.x, calcPos, roomsContainer.transform.position.z);

					return;
				}
				slot++;
			}
		}

		if (Premium.HasPremium())
		{
			CreateRoomViewController.Instance.Show();
		}
		else
		{
            quickMatchPopUp.SetActive(true);
		}
	}

	public void CreateNoPremiumTable()
	{
		// Six seats. Seats 4 and 5 are locked for non-premium players and their colour buttons are
		// hidden; the creator takes seat 0.
		Hashtable[] Slots = new Hashtable[6];
		for (int i = 0; i < 6; i++){
			if(i == 4 || i == 5){
				if (!Premium.HasPremium()){
					Slots[i] = new Hashtable
					{
						{"SlotState", (int) SlotStates.Locked}
					};
					ChangeColorButton[i].SetActive(false);
				}
				else{
					Slots[i] = new Hashtable
					{
						{"SlotState", (int) SlotStates.Waiting}
					};
				}
			}
			else{
				Slots[i] = new Hashtable
				{
					{"SlotState", (int) SlotStates.Waiting}
				};
			}
		}

		Hashtable ht = new Hashtable();
		ht.Add("Command", "CreateMatchLobby");
		ht.Add("GameType", (int)GameType.STRATEGIC_GAME_TYPE);
		ht.Add("TurnType", (int)TurnType.CLASSIC_TURN_TYPE);
		ht.Add("RotationType", (int)RotationType.CLASSIC_ROTATION_TYPE);
		// IsAttackTurn and IncludeDestructionObjetives are sent as the strings "false" and "true",
		// not as booleans.
		ht.Add("IsAttackTurn", "false");
		ht.Add("IncludeDestructionObjetives", "true");
		ht.Add("Slots", Slots);
		ht.Add("Data", new Hashtable
		       {
			{ "Slot", 0},
			{ "Username", PlayerPrefs.GetString("PlayerName")},
			{ "UserId", PlayerPrefs.GetString("PlayerID")},
		});

		Online.Send(ht);

		// Replies are read only in Update, so setting the flag right after Send still happens
		// before the JoinRoomSuccess reply is handled; that reply then opens the room list.
		waitingForAutoMatchLobbyCreation = true;

		ShowRoomOwnerButtons();
		ShowOnlineAd();
	}

	//Cancelar al buscar una sala
	public void CancelAutoMatchSearch()
	{
		LeaveAutomatchQueue();
	}

	public void CancelAutoMatchAlreadyFound()
	{
	}

	public void ConfirmAutoMatch()
	{
		// Sends only the command, with no room or seat data.
		Hashtable ht = new Hashtable();

		ht.Add("Command", "ConfirmAutomatch");

		Online.Send(ht);
	}

    //Ver Lobbys //2022 --> VER MESAS
    public void SeeRooms()
    {
        // Sets waitingForMainLobby so that the next JoinRoomSuccess shows the list. The ad popup
        // appears only when an ad is available and the "fnaScroll" key exists, and the premium
        // check afterwards always hides it.
        AudioManager.instance.PlaySfx("snd_button");
        waitingForMainLobby = true;

        lobbyRooms.SetActive(true);

        if (NativeAdManager.instance.IsAvailable(PlacementsEnum.ONLINE_ROOMS) && PlayerPrefs.HasKey("fnaScroll"))
        {
            nativeadPopUp.gameObject.SetActive(true);
            NativeAdPopUPGameobject.SetActive(true);
        }
        else
        {
            nativeadPopUp.gameObject.SetActive(false);
            NativeAdPopUPGameobject.SetActive(false);
        }

        if (Premium.HasPremium())
        {
            nativeadPopUp.gameObject.SetActive(false);
            NativeAdPopUPGameobject.SetActive(false);
        }
    }

    private void LeaveAutomatchQueue()
    {
        // The flag makes the JoinRoomSuccess reply hide the searching panel; leaving means joining
        // the no-man's-land room.
        leavingAutomatchQueue = true;

        Hashtable ht = new Hashtable();

        ht.Add("Command", "JoinRoom");
        ht.Add("RoomId", Online.NO_MANS_LAND_ID);

        Online.Send(ht);
    }

    #endregion


    /// <summary>
    /// Works as a mark-and-sweep pass. Each server entry updates the first unchecked child with the
    /// same number, or a new prefab instance is created for it. Children left unchecked are then
    /// destroyed, and the marks are cleared for the next poll.
    /// </summary>
    private void UpdateRooms(ArrayList htList)
    {
        bool userOwnsThisMatch = false;

        if(!Premium.HasPremium())
        {
            dontRooms.transform.localPosition = new Vector3(0,-87,0);
        }

        if (htList.Count == 0)
        {
            dontRooms.SetActive(true);
        }
        else
        {
            dontRooms.SetActive(false);
        }

        foreach (Hashtable ht in htList)
        {
            // "matchLobby_12" becomes room number 12.
            string roomId = ht["RoomId"].ToString().Replace("matchLobby_", string.Empty);
            int roomNum = int.Parse(roomId);
            bool roomFound = false;

            // Prueba: PODRÍA PASAR QUE LOS VIEJOS HAGAN REFERENCIA OTRA VEZ
            foreach (LobbyRoom room in roomsContainer.GetComponentsInChildren<LobbyRoom>())
            {
                if (!room.alreadyChecked && room.roomNumber == roomNum && !roomFound)
                {
                    room.alreadyChecked = true;
                    room.UpdateMatchState(ht);
                    roomFound = true;
                }
            }

            // Is a new room
            if (!roomFound && roomId != string.Empty)
            {
                userOwnsThisMatch = false;
                // Ownership means any slot of the table holds this player's PlayerID.
                foreach (Hashtable tableSlot in ht["Slots"] as ArrayList)
                {
                    if (tableSlot["UserId"] != null && tableSlot["UserId"].ToString().Equals(PlayerPrefs.GetString("PlayerID")))
                    {
                        userOwnsThisMatch = true;
                        break;
                    }
                }

                GameObject go = Instantiate(lobbyRoomPrefab);
                LobbyRoom roomInst = go.GetComponent<LobbyRoom>();
                roomInst.roomNumber = roomNum;
                roomInst.UpdateMatchState(ht);
                roomInst.alreadyChecked = true;
                roomInst.isLocalOwner = userOwnsThisMatch;
                // Assigning transform.parent keeps the world scale, so the local scale is reset to
                // 1 afterwards.
                go.transform.parent = roomsContainer.transform;
                go.transform.localScale = new Vector3(1, 1, 1);

            }
        }

        // Children not matched by this list are removed; the survivors are unmarked for the next
        // pass.
        foreach (LobbyRoom room in roomsContainer.GetComponentsInChildren<LobbyRoom>())
        {
            if (!room.alreadyChecked)
            {
                Destroy(room.gameObject);
            }
            else
            {
                room.alreadyChecked = false;
            }
        }
    }

    public void ShowRoomOwnerButtons()
    {
        // The two button pairs are shown alternately: owners see previous and begin, and everyone
        // else sees create and quick match.
        createRoomButton.SetActive(false);
        quickMatchButton.SetActive(false);

        previousButton.SetActive(true);
        beginButton.SetActive(true);
    }

    public void ShowCreateRoomButtons()
    {
        createRoomButton.SetActive(true);
        quickMatchButton.SetActive(true);

        previousButton.SetActive(false);
        beginButton.SetActive(false);
    }

    public void OpenHelp()
	{
	}

	public void ShowOnlineAd()
	{
    // Only sets showedOnlineAd for non-premium players; nothing is displayed here.
    if (!Premium.HasPremium() && !showedOnlineAd)
		{
			showedOnlineAd = true;
		}
	}

	public void OpenLink(string url)
	{
		// The URL is passed to Application.OpenURL as given.
		Application.OpenURL(url);
	}
}
