// The "OnlineOptions" scene (the online lobby), as the saved scene held it: the lobby controller
// with its toolbar (see rooms, create room, quick match, and the owner's previous and begin), the
// room list polled from the server with its LobbyRoom row prefab (six RoomParticipant slots), the
// premium room creation panel (CreateRoomViewController: game type, turn and rotation selectors,
// destruction objectives), the quick match popup without premium (create a table or the upsell),
// the automatch panels, the upsell popups (OnlineUpsellingController) and the alerts.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void OnlineOptions ()
	{
		LeaveRuntimeFieldsNull ();
		// A slot finds the room controller itself when its reference is left at None.
		EngineLoop.LeaveNull (typeof(RoomParticipant), "crvc");
		Managers ();
		GameObject cameraGo = Add ("Main Camera", typeof(Camera));
		cameraGo.tag = "MainCamera";

		GameObject canvas = Add ("Canvas");
		var lobby = Add<OnlineGameOptionsViewController> ();
		var create = Add<CreateRoomViewController> ();
		var upsell = Add<OnlineUpsellingController> ();
		create.onlineUpsellingController = upsell;
		lobby.titleLobby = Node (canvas, "TitleLobby");
		lobby.spinner = create.spinner = Node (canvas, "Spinner", false);
		lobby.darkBackground = Node (canvas, "DarkBackground", false);
		lobby.youDontHavePermissionPanel = Node (canvas, "YouDontHavePermission", false);

		// The toolbar; the owner's previous and begin replace create and quick match in a room.
		GameObject bar = Node (canvas, "Toolbar");
		lobby.seeRooms = Press (bar, "SeeRooms", lobby.SeeRooms);
		lobby.createRoomButton = Press (bar, "CreateRoom", create.Show).gameObject;
		lobby.quickMatchButton = Press (bar, "QuickMatch", lobby.QuickMatch).gameObject;
		lobby.previousButton = Press (bar, "Previous", () => create.Previous (true), false).gameObject;
		create.beginButton = Press (bar, "Begin", create.Begin, false);
		lobby.beginButton = create.beginButton.gameObject;
		lobby.help = Press (bar, "Help", lobby.OpenHelp);
		Press (bar, "Back", lobby.Back);

		// The room list, shown by SeeRooms; a row per room of the server's list.
		lobby.lobbyRooms = create.lobbyRooms = Node (canvas, "LobbyRooms", false);
		lobby.gamesInProgress = Label (lobby.lobbyRooms, "GamesInProgress");
		lobby.roomsContainer = Child<VerticalLayoutGroup> (lobby.lobbyRooms, "RoomsContainer").gameObject;
		lobby.dontRooms = Node (lobby.lobbyRooms, "NoRooms", false);
		lobby.lobbyRoomPrefab = EngineLoop.MakePrefab (LobbyRoomRow ());
		lobby.NativeAdPopUPGameobject = Node (lobby.lobbyRooms, "NativeAd", false);
		lobby.nativeadPopUp = lobby.NativeAdPopUPGameobject.AddComponent<NativeAdGui> ();
		lobby.nativeadPopUp.background = Node (lobby.NativeAdPopUPGameobject, "background");

		// Creating a room with options (premium): game type, turn, rotation, destruction objectives.
		lobby.createRoomPanel = create.createRoomPanel = Node (canvas, "CreateRoomPanel", false);
		create.title = Localized (create.createRoomPanel, "Title", "GameMode");
		create.chooseGamemode = Node (create.createRoomPanel, "ChooseGamemode");
		Press (create.chooseGamemode, "WorldDomination", create.SetWorldDomination);
		Press (create.chooseGamemode, "SecretObjectives", create.SetSecretObjetives);
		create.includeDestructionObjetivesToggle = Child<Toggle> (create.chooseGamemode, "IncludeDestructionObjectives");
		create.includeDestructionObjetivesToggle.isOn = true;
		create.includeDestructionObjetivesToggle.onValueChanged.AddListener (on => create.ChangeObjectiveDestructionMode ());
		create.turnScrollBar = Child<Scrollbar> (create.chooseGamemode, "TurnType");
		create.turnScrollBar.onValueChanged.AddListener (v => create.ChangeTurnType ());
		Press (create.chooseGamemode, "ChangeTurnType", create.OnChangeTurnTypeClick);
		create.rotationScrollBar = Child<Scrollbar> (create.chooseGamemode, "RotationType");
		create.rotationScrollBar.onValueChanged.AddListener (v => create.ChangeRotationType ());
		Press (create.chooseGamemode, "ChangeRotationType", create.OnChangeRotationTypeClick);
		create.finalBoard = Node (create.createRoomPanel, "FinalBoard", false);
		create.nextBtn = Press (create.createRoomPanel, "Next", create.Next);
		create.prevBtn = Press (create.createRoomPanel, "Prev", lobby.Back);
		lobby.roomCreatedPanel = create.RoomCreated = Node (canvas, "RoomCreated", false);
		create.singleRoom = Child<LobbyRoom> (create.RoomCreated, "SingleRoom");
		lobby.ChangeColorButton = Enumerable.Range (0, 6).Select (i => Node (create.RoomCreated, "ChangeColor" + i)).ToArray ();

		// Without premium: the quick match popup (a table of four, or the upsell) and the upsells.
		lobby.quickMatchPopUp = upsell.QuickMatchPopUp = Node (canvas, "QuickMatchPopUp", false);
		Press (lobby.quickMatchPopUp, "CreateTable", lobby.CreateNoPremiumTable).onClick.AddListener (() => lobby.quickMatchPopUp.SetActive (false));
		Press (lobby.quickMatchPopUp, "Premium", upsell.ShowUpselling);
		Press (lobby.quickMatchPopUp, "CloseQuickMatch", () => lobby.quickMatchPopUp.SetActive (false));
		upsell.upselling = Node (canvas, "Upselling", false);
		upsell.premiumPanel = Node (upsell.upselling, "PremiumPanel");
		upsell.PriceFields = new[] { Label (upsell.premiumPanel, "Price") };
		Press (upsell.premiumPanel, "BuyPremium", () => upsell.purchase ("premium"));
		Press (upsell.upselling, "Subscriptions", upsell.ShowSubscriptionUpselling);
		Press (upsell.upselling, "CloseUpselling", () => upsell.upselling.SetActive (false));
		upsell.subscriptionPanel = Node (upsell.upselling, "SubscriptionPanel", false);
		upsell.subscriptionUpselling = Node (canvas, "SubscriptionUpselling", false);
		Press (upsell.subscriptionUpselling, "BuySubscription", () => upsell.purchase ("subscription_mensual"));
		Press (upsell.subscriptionUpselling, "CloseSubscription", () => upsell.subscriptionUpselling.SetActive (false));
		upsell.alertPopup = Node (canvas, "PurchaseAlert", false);
		upsell.alertTitle = Label (upsell.alertPopup, "AlertTitle");
		upsell.alertContent = Label (upsell.alertPopup, "AlertContent");
		Press (upsell.alertPopup, "ClosePurchaseAlert", () => upsell.alertPopup.SetActive (false));

		// Automatch: searching (cancel) and found (confirm or cancel).
		lobby.searchingAutoMatch = Node (canvas, "SearchingAutoMatch", false);
		Press (lobby.searchingAutoMatch, "CancelSearch", lobby.CancelAutoMatchSearch);
		lobby.autoMatchFound = Node (canvas, "AutoMatchFound", false);
		Press (lobby.autoMatchFound, "Confirm", lobby.ConfirmAutoMatch);
		Press (lobby.autoMatchFound, "Cancel", lobby.CancelAutoMatchAlreadyFound);
		BuildAlerts (canvas);
	}

	/// <summary>A room of the list: its number, game type and rule icons, and six slots Slot0..Slot5.</summary>
	static GameObject LobbyRoomRow ()
	{
		GameObject row = Add ("LobbyRoom", typeof(LobbyRoom));
		var room = row.GetComponent<LobbyRoom> ();
		room.RoomNumberText = Label (row, "RoomNumber");
		room.GameTypeDescription = Label (row, "GameType");
		room.participants = Enumerable.Range (0, 6).Select (i => {
			RoomParticipant slot = Child<RoomParticipant> (row, "Slot" + i);
			slot.position = i;
			slot.lobbyRoom = room;
			slot.playerName = Label (slot.gameObject, "PlayerName");
			slot.localPlayerImg = Child<Image> (slot.gameObject, "LocalPlayer", false).gameObject;
			slot.localPlayerBackground = Node (slot.gameObject, "LocalPlayerBackground", false);
			slot.open = Node (slot.gameObject, "Open", false);
			slot.available = Node (slot.gameObject, "Available", false);
			Press (slot.gameObject, "SlotButton", slot.click);
			return slot;
		}).ToArray ();
		return row;
	}
}
