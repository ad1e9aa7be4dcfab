using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DorvaVia;
using UnityEngine;
using Xunit;

/// <summary>
/// The second client of an online job: the built host run as its own process on its own data
/// folder, pointed at the tests' server stand-in, fed the host's commands on its standard input.
/// Its account (made once) stays logged in there, so each start goes from the splash to the lobby.
/// The host runs a second of frames after each line (a wait: that much more) and none between
/// lines, so an idle peer is sent a comment line now and then to keep its game going.
/// </summary>
sealed class Peer : IDisposable
{
	static string dataDir;
	readonly Process process;
	readonly List<string> lines = new List<string> ();
	readonly System.Threading.Timer ticker;
	DateTime busyUntil = DateTime.UtcNow;
	int mark;

	Peer ()
	{
		var start = new ProcessStartInfo ("dotnet", Path.Combine (AppContext.BaseDirectory, "Host.dll")) {
			WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
		};
		start.Environment [Application.DataDirVariable] = dataDir;
		start.Environment ["http_proxy"] = Environment.GetEnvironmentVariable ("http_proxy");
		process = Process.Start (start);
		process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add (e.Data); };
		process.BeginOutputReadLine ();
		ticker = new System.Threading.Timer (_ => {
			if (DateTime.UtcNow > busyUntil)
				Do ("#");
		}, null, 200, 200);
	}

	/// <summary>A second client connected to the realtime server from its menu (the rejoin panel shows if it is still seated in a match).</summary>
	public static Peer Connected ()
	{
		if (dataDir == null) {
			dataDir = Path.Combine (Path.GetTempPath (), "game-tests", "peer" + Guid.NewGuid ().ToString ("N"));
			string email = "peer" + Guid.NewGuid ().ToString ("N").Substring (0, 10) + "@example.com";
			bool made = false;
			ElvitroManager.userServices.onCreateSuccessfull += (u, c) => made = true;
			ElvitroManager.userServices.CreateUser (new User { email = email, password = "secreto1", nickName = "peer" });
			OnlineTests.Until (() => made);
			var peer = new Peer ();
			peer.Do ("call LoadMainMenuAfterSplash.load", "call MainMenuViewController.Profile", "type LoginMethodViewController.mailInput " + email,
				"type LoginMethodViewController.passInput secreto1", "call LoginMethodViewController.LoginWithEmail", "wait 1");
			return peer.Online ();
		}
		var again = new Peer ();
		again.Do ("call LoadMainMenuAfterSplash.load");
		return again.Online ();
	}

	Peer Online ()
	{
		Do ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOnline");
		OnlineTests.Until (() => Saw ("\"Connected\""), 40);
		return this;
	}

	/// <summary>A second client in the online lobby (leaving a match it was still seated in).</summary>
	public static Peer InLobby ()
	{
		Peer peer = Connected ();
		if (peer.Saw ("\"RoomId\":\"match_"))
			peer.Do ("call LoginMethodViewController.QuitMatch");
		OnlineTests.Until (() => peer.Saw ("GetMatchLobbyList"));
		return peer;
	}

	public void Do (params string[] commands)
	{
		lock (process)
			try {
				foreach (string c in commands) {
					process.StandardInput.WriteLine (c);
					double wait = c.StartsWith ("wait ") ? double.Parse (c.Substring (5), System.Globalization.CultureInfo.InvariantCulture) : 0;
					busyUntil = (busyUntil > DateTime.UtcNow ? busyUntil : DateTime.UtcNow).AddSeconds (1 + wait);
				}
				process.StandardInput.Flush ();
			} catch (Exception) {
			}
	}

	/// <summary>Whether the peer printed the text since the last Mark (or ever).</summary>
	public bool Saw (string text, bool ever = false)
	{
		lock (lines)
			return lines.Skip (ever ? 0 : mark).Any (l => l.Contains (text));
	}

	public void Mark ()
	{
		lock (lines)
			mark = lines.Count;
	}

	/// <summary>Runs the commands, then waits until the peer printed the text.</summary>
	public void Expect (string text, params string[] commands)
	{
		Mark ();
		Do (commands);
		OnlineTests.Until (() => Saw (text), 40 + commands.Length);
	}

	/// <summary>The nation lines of the peer's show: owner and troops of each nation.</summary>
	public string[] Map ()
	{
		Expect ("active player:", "show");
		lock (lines)
			return lines.Skip (mark).Where (l => l.Contains (": nation ")).ToArray ();
	}

	public void Dispose ()
	{
		try {
			ticker.Dispose ();
			lock (process)
				process.StandardInput.Close ();
			if (!process.WaitForExit (5000))
				process.Kill ();
		} catch (Exception) {
		}
	}
}

/// <summary>Online play with two clients: this process's game and a Peer, through the server stand-in's realtime part.</summary>
public class OnlineTests : IDisposable
{
	public OnlineTests ()
	{
		ServerFixture.Up ();
		Environment.SetEnvironmentVariable ("MAP_FILE", Path.Combine (AppContext.BaseDirectory, "map.json"));
	}

	public void Dispose ()
	{
		Environment.SetEnvironmentVariable ("MAP_FILE", null);
		EngineLoop.Paced = false;
		if (Online.online != null && Online.online.websocket != null)
			Online.Disconnect ();
		ServerFixture.Down ();
	}

	/// <summary>Runs frames on real time until cond holds, or fails after that many seconds.</summary>
	internal static void Until (Func<bool> cond, float seconds = 40)
	{
		bool paced = EngineLoop.Paced;
		EngineLoop.Paced = true;
		bool held = EngineLoop.RunUntil (cond, seconds);
		EngineLoop.Paced = paced;
		Assert.True (held);
	}

	/// <summary>This client, logged in with a new account, from the menu to the online lobby.</summary>
	static OnlineGameOptionsViewController Lobby ()
	{
		AccountTests.Menu ();
		AccountTests.LogIn (AccountTests.Register ());
		EngineLoop.Paced = true;
		Commands.Run ("call MainMenuViewController.Play");
		Commands.Run ("call MainMenuViewController.PlayOnline");
		// The first poll's answer is in.
		Until (() => OnlineGameOptionsViewController.Instance != null && !string.IsNullOrEmpty (OnlineGameOptionsViewController.Instance.gamesInProgress.text));
		return OnlineGameOptionsViewController.Instance;
	}

	[Fact]
	public void PlayOnlineReachesTheLobbyWhereBothSeeTheNewTable ()
	{
		OnlineGameOptionsViewController lobby = null;
		string printed = ServerFixture.Printed (() => lobby = Lobby ());
		// The balancer's address, the version check, the socket, then out of any room.
		Assert.Matches ("(?s)serverIP=127\\.0\\.0\\.1:\\d+\\s+(?:.*\\s)?WEBSOCKET OPEN\\s+>>>>>> {\"Command\":\"Connected\",\"RoomId\":\"nomansland\"}\\s+{[^\\n]*\"JoinRoom\""
			+ ".*>>>>>> {\"Command\":\"JoinRoomSuccess\",\"RoomId\":\"nomansland\"}.*\"GetMatchLobbyList\".*\"Command\":\"MatchLobbyList\"", printed);
		using Peer peer = Peer.InLobby ();
		// No table yet: without premium the quick match offers a table of four.
		Commands.Run ("call OnlineGameOptionsViewController.QuickMatch");
		Until (() => lobby.quickMatchPopUp.activeSelf);
		Commands.Run ("press CreateTable");
		Until (() => lobby.lobbyRooms.activeSelf && lobby.roomsContainer.GetComponentsInChildren<LobbyRoom> ().Length == 1);
		peer.Expect ("RoomNumber: text \"" + Play.Find<LobbyRoom> ().roomNumber + "\"", "call OnlineGameOptionsViewController.SeeRooms", "wait 1", "show");
		Until (() => peer.Saw ("PlayerName: text \"" + PlayerPrefs.GetString ("PlayerName") + "\"") && peer.Saw ("PlayerName: text \"Cerrado\""));
		Assert.Equal (new[] { "HUMAN", "OPEN", "OPEN", "OPEN", "CLOSED", "CLOSED" }, Play.Find<LobbyRoom> ().participants.Select (p => p.ss.ToString ()));
	}

	[Fact]
	public void QuickMatchPassesOverAFullTableForOneWithASeatFree ()
	{
		OnlineGameOptionsViewController lobby = Lobby ();
		string seat = "{\"SlotState\":1,\"UserId\":\"u\",\"Username\":\"u\"}", open = "{\"SlotState\":0}", locked = "{\"SlotState\":3}";
		Func<int, string[], string> table = (n, slots) => "{\"RoomId\":\"matchLobby_" + n + "\",\"TurnType\":0,\"RotationType\":1,\"Slots\":[" + string.Join (",", slots) + "]}";
		string sent = ServerFixture.Printed (() => {
			Online.buffer.Add ("{\"Command\":\"MatchLobbyList\",\"OpenMatchesCount\":7,\"List\":[" + table (901, new[] { seat, seat, seat, seat, locked, locked })
				+ "," + table (902, new[] { seat, open, open, open, locked, locked }) + "]}");
			Until (() => lobby.gamesInProgress.text == "7");
			Commands.Run ("call OnlineGameOptionsViewController.QuickMatch");
		});
		Assert.Matches ("\"RoomId\":\"matchLobby_902\".*\"Command\":\"JoinRoom\"|\"Command\":\"JoinRoom\".*\"RoomId\":\"matchLobby_902\"", sent);
		Assert.Contains ("\"Slot\":1", sent);
		Assert.False (lobby.quickMatchPopUp.activeSelf);
	}

	/// <summary>This client's nation lines, as the peer's show prints them.</summary>
	static string[] Map ()
	{
		return ServerFixture.Printed (() => Commands.Run ("show")).Split ('\n').Where (l => l.Contains (": nation ")).Select (l => l.TrimEnd ()).ToArray ();
	}

	/// <summary>Both clients show the same map, once the peer has caught up.</summary>
	static void Same (Peer peer)
	{
		Until (() => Map ().SequenceEqual (peer.Map ()), 30);
	}

	/// <summary>A table of this client's (without premium: CreateNoPremiumTable) that the peer joins by quick match.</summary>
	static Peer Table (OnlineGameOptionsViewController lobby)
	{
		Commands.Run ("call OnlineGameOptionsViewController.QuickMatch");
		Until (() => lobby.quickMatchPopUp.activeSelf);
		Commands.Run ("press CreateTable");
		Peer peer = Peer.InLobby ();
		peer.Expect ("\"Slot\":1", "call OnlineGameOptionsViewController.QuickMatch");
		return peer;
	}

	/// <summary>This client's table with the peer seated, started: both in the Map.</summary>
	static Peer Match ()
	{
		Peer peer = Table (Lobby ());
		PlayerPrefs.SetInt ("showDice", 0);
		Until (() => Play.Find<CreateRoomViewController> ().beginButton.interactable);
		peer.Mark ();
		Commands.Run ("call CreateRoomViewController.Begin");
		Until (() => GameViewController.Instance != null && Game.Instance.Players != null && peer.Saw ("initOnline"));
		return peer;
	}

	[Fact]
	public void StartMatchLoadsTheSameStartingStateOnBoth ()
	{
		using Peer peer = Match ();
		Assert.Equal (2, Game.humanPlayersOnGame);
		Assert.Equal (RoundType.FIRST_REINFORCEMENTS_ROUND, Game.RoundType);
		Assert.Equal (5, Game.GetActivePlayer ().Reinforcements);
		Same (peer);
		peer.Expect ("active player: " + Game.GetActivePlayer ().playerName + ", phase REINFORCEMENTS", "show");
	}

	static Game Game => global::Game.Instance;
	static Player Me => Game.Players.First (p => p.playerId == Online.userId);

	/// <summary>Runs the commands on this client, or on the peer when it is on turn, and waits for the next turn.</summary>
	static void Turn (Peer peer, params string[] commands)
	{
		Player active = Game.GetActivePlayer ();
		if (active == Me)
			foreach (string c in commands)
				Commands.Run (c);
		else
			peer.Do (new[] { "#" }.Concat (commands).ToArray ());
		Until (() => Game.GetActivePlayer () != active, 30);
	}

	/// <summary>Places all the reinforcements of the player on turn on the nation and ends the turn.</summary>
	static void PlaceAll (Peer peer, Nation at)
	{
		if (Game.GetActivePlayer () == Me)
			Turn (peer, Enumerable.Repeat ("call GameViewController.AddTroop", Me.Reinforcements).Prepend ("tap " + at.nationId).Append ("call GameViewController.EndPhase").ToArray ());
		else
			Turn (peer, "tap " + at.nationId, "call GameViewController.OnPointerOnPlus true", "wait 0.5", "call GameViewController.OnPointerOnPlus false", "call GameViewController.EndPhase");
	}

	[Fact]
	public void PremiumRoomWithObjectivesAndCpuSeatsRunByTheAdmin ()
	{
		OnlineGameOptionsViewController lobby = Lobby ();
		var create = Play.Find<CreateRoomViewController> ();
		// Options need premium: the upsell first, bought by the billing stand-in answering paid for this test.
		Commands.Run ("call CreateRoomViewController.Show");
		Assert.True (create.onlineUpsellingController.upselling.activeSelf);
		Unibiller.TestAnswerPaid = true;
		try {
			Commands.Run ("press BuyPremium");
			Until (Premium.HasPremium);
		} finally {
			Unibiller.TestAnswerPaid = false;
		}
		Commands.Run ("call CreateRoomViewController.Show");
		Assert.True (create.createRoomPanel.activeSelf);
		Commands.Run ("call CreateRoomViewController.SetSecretObjetives");
		Commands.Run ("call CreateRoomViewController.Next");
		Until (() => lobby.roomsContainer.GetComponentsInChildren<LobbyRoom> ().Length == 1);
		Assert.False (create.createRoomPanel.activeSelf);
		Commands.Run ("call Slot2/RoomParticipant.click");
		Commands.Run ("call Slot3/RoomParticipant.click");
		using Peer peer = Peer.InLobby ();
		peer.Expect ("\"Slot\":1", "call OnlineGameOptionsViewController.QuickMatch");
		Until (() => create.beginButton.interactable);
		string printed = ServerFixture.Printed (() => {
			peer.Mark ();
			Commands.Run ("call CreateRoomViewController.Begin");
			Until (() => Game?.Players != null && peer.Saw ("initOnline"));
			Assert.Equal (GameType.OBJECTIVE_GAME_TYPE, Game.GameType);
			Assert.Equal (4, Game.Players.Count);
			Player other = Game.Players.First (p => p.playerType == PlayerType.HUMAN_PLAYER_TYPE && p != Me);
			Assert.Equal (ObjectiveManager.getDescription (Me.objectiveId), GameViewController.Instance.objectiveDescription.text);
			peer.Expect ("ObjectiveDescription: text \"" + ObjectiveManager.getDescription (other.objectiveId) + "\"", "show");
			// The first round: the humans place, the CPU seats play on this client, the admin's.
			while (Game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND)
				if (Game.GetActivePlayer ().playerType == PlayerType.CPU_PLAYER_TYPE)
					Until (() => Game.RoundType != RoundType.FIRST_REINFORCEMENTS_ROUND || Game.GetActivePlayer ().playerType != PlayerType.CPU_PLAYER_TYPE, 30);
				else
					PlaceAll (peer, Game.GetActivePlayer ().NationsOwned [0]);
		});
		// One for each CPU seat's first turn, and one more when the next round opens on a CPU seat.
		Assert.InRange (printed.Split ('\n').Count (l => l.Contains ("\"HandleBotOk\"")), 2, 3);
		Same (peer);
	}

	[Fact]
	public void ActionsOfEachAreAppliedOnTheOtherWithTheSameDice ()
	{
		using Peer peer = Match ();
		// A nation of mine bordering one of the peer's, and one of the peer's away from them.
		Nation from = Me.NationsOwned.First (n => n.connections.Any (c => c.Owner != Me));
		Nation to = from.connections.First (c => c.Owner != Me);
		Nation theirs = Game.Players.First (p => p != Me).NationsOwned.First (n => n != to);
		// Two rounds of placing, then the first attack round, where the peer ends its turn at once.
		for (int turn = 0; turn < 4; turn++)
			PlaceAll (peer, Game.GetActivePlayer () == Me ? from : theirs);
		if (Game.GetActivePlayer () != Me)
			Turn (peer, Enumerable.Repeat ("call GameViewController.EndPhase", 4).ToArray ());
		Assert.Equal (9, from.Troops);
		Same (peer);

		string printed = ServerFixture.Printed (() => {
			while (to.Owner != Me && from.Troops > 1) {
				Commands.Run ("tap " + from.nationId);
				Commands.Run ("tap " + to.nationId);
				Commands.Run ("call GameViewController.doAction");
				Until (() => Me.ActionQueue.Count == 0);
			}
			Assert.Equal (Me, to.Owner);
			// The move after the conquest, then fortifying, the card and the end of the turn.
			Commands.Run ("tap " + to.nationId);
			Commands.Run ("call GameViewController.Ok");
			Commands.Run ("call GameViewController.EndPhase");
			Until (() => Me.PlayerPhase == PlayerPhase.FORTIFY);
			Commands.Run ("tap " + from.nationId);
			Commands.Run ("tap " + to.nationId);
			Commands.Run ("tap " + to.nationId);
			Commands.Run ("call GameViewController.Ok");
			Commands.Run ("call GameViewController.EndPhase");
			Until (() => Me.PlayerPhase == PlayerPhase.CARDS);
			Turn (peer, "call GameViewController.EndPhase");
		});
		Assert.Single (Me.Cards);
		string[] mine = printed.Split ('\n').Where (l => l.Contains (" attacks ") || l.Contains ("Card of nation")).Select (l => l.Trim ()).ToArray ();
		Until (() => mine.All (line => peer.Saw (line, true)));
		Same (peer);
		Assert.Matches ("^0:[0-5][0-9]$", GameViewController.Instance.timerText.text);
		// Each Ping was answered by a Pong all along, else the game would have started reconnecting.
		Assert.False (GameViewController.Instance.reconnectPanel.activeSelf);
	}

	/// <summary>Clicks the slot of this client's room row; returns the mini alert it showed ("" for none), once gone.</summary>
	static string Click (int slot, string method = "click")
	{
		var mini = Play.Find<MiniAlertViewController> ();
		mini.duration = 0.1f;
		mini.msg.text = "";
		Commands.Run ("call Slot" + slot + "/RoomParticipant." + method);
		string shown = mini.msg.text;
		EngineLoop.RunFrames (2);
		Until (() => !mini.msg.gameObject.activeSelf);
		return shown;
	}

	static SlotState Slot (int slot) => Play.Find<LobbyRoom> ().participants [slot].ss;

	[Fact]
	public void TheOwnerChangesSlotsWithoutPremiumAndThePeerJoinsThenTheTableCloses ()
	{
		OnlineGameOptionsViewController lobby = Lobby ();
		Commands.Run ("call OnlineGameOptionsViewController.QuickMatch");
		Until (() => lobby.quickMatchPopUp.activeSelf);
		Commands.Run ("press CreateTable");
		Until (() => lobby.roomsContainer.GetComponentsInChildren<LobbyRoom> ().Length == 1);
		using Peer peer = Peer.InLobby ();
		// The peer sees the table, seats 4 and 5 locked, and joins seat 1.
		peer.Expect ("RoomNumber: text", "call OnlineGameOptionsViewController.SeeRooms", "wait 1", "show");
		peer.Expect ("\"Slot\":1", "call Slot1/RoomParticipant.click");
		Until (() => Slot (1) == SlotState.HUMAN);
		Assert.Equal ("", Click (2));
		Until (() => Slot (2) == SlotState.CPU);
		Assert.Equal ("Solo un jugador VIP puede cerrar lugares", Click (2));
		Until (() => Slot (2) == SlotState.OPEN);
		Assert.Equal ("", Click (3, "ChangeAdminSlot"));
		Until (() => Slot (3) == SlotState.CPU);
		Assert.Equal ("Solo un jugador VIP puede abrir lugares", Click (4));
		Assert.Equal ("Solo un jugador VIP puede expulsar jugadores", Click (1));
		Assert.Equal (SlotState.CLOSED, Slot (4));
		Assert.Equal (SlotState.HUMAN, Slot (1));
		// The owner leaves: the table closes and the peer is told.
		peer.Mark ();
		Commands.Run ("call OnlineGameOptionsViewController.Back");
		Until (() => MainMenuViewController.Instance != null);
		Until (() => peer.Saw ("\"RoomId\":\"nomansland\""));
		peer.Expect ("La partida fue cerrada", "show");
	}

	[Fact]
	public void APlayerQuitsTheOtherWinsWithPointsThenBackToTheLobby ()
	{
		using Peer peer = Match ();
		var alert = Play.Find<AlertViewController> ();
		peer.Do ("call GameViewController.Quit");
		Until (() => Game.Finished && alert.label.text.EndsWith ("abandonó la partida. ¡Ganaste!"));
		Player other = Game.Players.First (p => p != Me);
		Assert.Equal (LostReason.LOST_REASON_DISCONNECT, other.LostReason);
		Assert.Equal (Me, Game.winner);
		Assert.Equal (6, Me.points);
		peer.Expect ("Play: button", "show");
		// The alert's close shows the game over screen; from it, back to the lobby.
		Commands.Run ("call AlertViewController.Close");
		var over = GameViewController.Instance.gameOverViewController;
		Until (() => over.gameObject.activeSelf);
		Assert.Equal ("+6", over.points.text);
		Commands.Run ("press BackToLobby");
		Until (() => OnlineGameOptionsViewController.Instance != null);
	}

	[Fact]
	public void ALeftPlayerRejoinsFromTheMenuPanelOrQuitsTheMatch ()
	{
		Peer peer = Match ();
		PlaceAll (peer, Game.GetActivePlayer ().NationsOwned [0]);
		Same (peer);
		peer.Dispose ();
		// Back from the menu: the panel offers the match; rejoining replays it to the same state.
		using (peer = Peer.Connected ()) {
			Assert.True (peer.Saw ("\"RoomId\":\"match_"));
			peer.Expect ("initOnline", "call LoginMethodViewController.RejoinMatch");
			Same (peer);
		}
		using (peer = Peer.Connected ()) {
			peer.Do ("call LoginMethodViewController.QuitMatch");
			Until (() => Game.Finished && Game.winner == Me);
			peer.Expect ("GetMatchLobbyList");
		}
	}

	[Fact]
	public void ADroppedConnectionReconnectsInsideTheMatchAndResynchs ()
	{
		using Peer peer = Match ();
		PlaceAll (peer, Game.GetActivePlayer ().NationsOwned [0]);
		var gvc = GameViewController.Instance;
		string printed = ServerFixture.Printed (() => {
			Online.online.websocket.Close ();
			// Pings go unanswered: after four the game reconnects (game time run fast).
			EngineLoop.Paced = false;
			Assert.True (EngineLoop.RunUntil (() => gvc.reconnectPanel.activeSelf, 30));
			EngineLoop.Paced = true;
			Until (() => !gvc.reconnectPanel.activeSelf);
		});
		Assert.Contains ("Reconnecting... (1 attempts)", printed);
		Assert.Contains ("\"Command\":\"Resynch\"", printed);
		Same (peer);
	}

	/// <summary>No code joins the automatch queue, so the stand-in never forms one: its messages are put on the client's queue.</summary>
	[Fact]
	public void AutomatchConfirmAndCancelAsTheCodeHasThem ()
	{
		OnlineGameOptionsViewController lobby = Lobby ();
		var alert = Play.Find<AlertViewController> ();
		string sent = ServerFixture.Printed (() => {
			Online.buffer.Add ("{\"Command\":\"AutomatchFound\"}");
			Until (() => lobby.autoMatchFound.activeSelf);
			Commands.Run ("press Confirm");
			Online.buffer.Add ("{\"Command\":\"AutomatchCanceled\",\"KeepSearching\":true}");
			Until (() => lobby.searchingAutoMatch.activeSelf && !lobby.autoMatchFound.activeSelf);
			Assert.Equal (Localization.Instance.Localize ("CancelledDueToUnconfirmedPlayers"), Play.Find<MiniAlertViewController> ().msg.text);
			// Cancelling leaves the queue; the server's JoinRoomSuccess closes the search.
			Commands.Run ("press CancelSearch");
			Until (() => !lobby.searchingAutoMatch.activeSelf);
			Online.buffer.Add ("{\"Command\":\"AutomatchFound\"}");
			Online.buffer.Add ("{\"Command\":\"AutomatchCanceled\",\"KeepSearching\":false}");
			Until (() => alert.alertObject.activeSelf && !lobby.autoMatchFound.activeSelf);
			Assert.Equal (Localization.Instance.Localize ("RemovedDueToUnconfirmation"), alert.label.text);
			Commands.Run ("call AlertViewController.Close");
		});
		Assert.Contains ("\"Command\":\"ConfirmAutomatch\"", sent);
		Assert.Equal (2, sent.Split ('\n').Count (l => l.Contains ("\"RoomId\":\"nomansland\"") && l.StartsWith ("{")));
	}
}
