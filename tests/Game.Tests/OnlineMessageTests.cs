using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The branches of the online message handling, on one client: the server's messages are put on
/// its inbound queue (Online.buffer) as they arrive; what it sends is printed by Online.Send (its
/// socket is never opened). The starting state is the one the server stand-in deals.
/// </summary>
public class OnlineMessageTests : IDisposable
{
	public OnlineMessageTests ()
	{
		ServerFixture.Down ();
		Environment.SetEnvironmentVariable ("MAP_FILE", Path.Combine (AppContext.BaseDirectory, "map.json"));
	}

	public void Dispose ()
	{
		Environment.SetEnvironmentVariable ("MAP_FILE", null);
	}

	static Game Game => Game.Instance;
	static Player Me => Game.GetPlayerWithId ("me");
	static Player You => Game.GetPlayerWithId ("you");

	/// <summary>The Map of an online match dealt for me, you and a CPU, you on turn, from the menu (no server).</summary>
	static GameViewController Match (int gameType = 0)
	{
		var dealt = ServerStandIn.Match.Deal ("match_9", "me", gameType, 1, 1, false, true, new List<(int, string, string)> { (0, "me", "Me"), (1, "you", "You"), (2, null, "CPU 3") });
		Hashtable state = dealt.Start.ToJsonString ().hashtableFromJson ();
		var players = (ArrayList)state ["players"];
		int you = players.Cast<Hashtable> ().ToList ().FindIndex (p => (string)p ["playerId"] == "you");
		((Hashtable)players [0]) ["phase"] = 0;
		((Hashtable)players [you]) ["phase"] = 1;
		((Hashtable)players [you]) ["reinforcements"] = 5;
		state ["playersTurnIndex"] = state ["roundStartPlayerIndex"] = you;
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load");
		PlayerPrefs.SetInt ("showDice", 0);
		Online.userId = "me";
		Online.ServerIP = "127.0.0.1:9";
		Online.online.websocket = new BestHTTP.WebSocket.WebSocket (new Uri ("ws://127.0.0.1:9/"), "", "");
		Data.Instance.SetOnlineAndStart ("match_9", state);
		EngineLoop.RunFor (1f);
		return GameViewController.Instance;
	}

	/// <summary>A message from the server; returns what the client printed while handling it.</summary>
	static string Receive (string json)
	{
		return ServerFixture.Printed (() => {
			Online.buffer.Add (json);
			EngineLoop.RunUntil (() => Online.buffer.Count == 0 && Game.Players.All (p => p.ActionQueue.Count == 0), 10);
			EngineLoop.RunFrames (2);
		});
	}

	static string Act (int id, string type, string data = "", string from = "you")
	{
		return Receive ("{\"Command\":\"GameMessage\",\"MatchId\":\"match_9\",\"SenderId\":\"" + from + "\",\"ActionData\":{\"ActionId\":" + id + ",\"FromUserId\":\"" + from + "\",\"ActionType\":\"" + type + "\"" + data + "}}");
	}

	[Fact]
	public void EachActionOfAnotherPlayerIsAppliedAsSent ()
	{
		GameViewController gvc = Match ();
		Assert.Equal (You, Game.GetActivePlayer ());
		Nation from = You.NationsOwned.First (n => n.connections.Any (c => c.Owner == Me));
		Nation to = from.connections.First (c => c.Owner == Me);
		Act (0, "PLACE_TROOP_ACTION", ",\"NationIds\":[" + from.nationId + "],\"Troops\":[2]");
		Assert.Equal (3, from.Troops);
		Assert.Equal (3, You.Reinforcements);
		// The continent bonus: its phase, then troops placed beyond the reinforcements.
		Act (1, "SET_PLAYER_PHASE_ACTION", ",\"Phase\":2");
		Assert.Equal (PlayerPhase.CONTINENT_REINFORCEMENTS, You.PlayerPhase);
		Act (2, "PLACE_TROOP_ACTION", ",\"NationIds\":[" + from.nationId + "],\"Troops\":[5]");
		Assert.Equal (8, from.Troops);
		Assert.Equal (0, You.Reinforcements);
		// The attack's outcome is the one sent, dice included: the conquest moves one troop in.
		string printed = Act (3, "ATTACK_ACTION", ",\"AttackingNationId\":" + from.nationId + ",\"DefendingNationId\":" + to.nationId
			+ ",\"AttackingLosses\":0,\"DefendingLosses\":1,\"AttackingDice\":[2,2,1],\"DefendingDice\":[1]");
		Assert.Contains ("dice 2,2,1 vs 1, losses 0 / 1", printed);
		Assert.Equal (You, to.Owner);
		Assert.Equal (7, from.Troops);
		Act (4, "MOVE_TROOPS_ACTION", ",\"FromNationId\":" + from.nationId + ",\"ToNationId\":" + to.nationId + ",\"Troops\":2");
		Assert.Equal (5, from.Troops);
		Assert.Equal (3, to.Troops);
		// A card with the deck's order, its single-nation bonus, then an exchange.
		Nation own = You.NationsOwned.First (n => n != from && n != to);
		string deck = string.Join (",", Game.cardsList.Select (c => c.Nation.nationId).Reverse ());
		Act (5, "GIVE_CARD_ACTION", ",\"CardNationId\":" + own.nationId + ",\"DeckIndex\":7,\"CardNationIds\":[" + deck + "]");
		Card card = Game.GetCardForNation (own.nationId);
		Assert.Equal (new[] { card }, You.Cards);
		Assert.True (card.HeldByPlayer);
		Assert.Equal (7, Game.currentCardIndex);
		Assert.Equal (deck, string.Join (",", Game.cardsList.Select (c => c.Nation.nationId)));
		Act (6, "SINGLE_NATION_REINFORCEMENT_ACTION", ",\"CardNationId\":" + own.nationId);
		Assert.Equal (4, own.Troops);
		Act (7, "REINFORCE_AND_DELETE_CARDS_ACTION", ",\"Troops\":4,\"CardNationIds\":[" + own.nationId + "]");
		Assert.Equal (4, You.Reinforcements);
		Assert.Empty (You.Cards);
		Assert.False (card.HeldByPlayer);
		Assert.Equal (1, You.exchangesMade);
		Act (8, "END_TURN_ACTION");
		Assert.NotEqual (You, Game.GetActivePlayer ());

		// The turn timer, and an action out of order: the client asks for the match again and
		// waits for it, then starts over from it.
		Receive ("{\"Command\":\"TimerTick\",\"Seconds\":42}");
		Assert.Equal ("0:42", gvc.timerText.text);
		Assert.Contains ("\"Command\":\"Resynch\"", Act (42, "END_TURN_ACTION"));
		Act (9, "END_TURN_ACTION");
		Assert.Equal (5, from.Troops);
		var dealt = (Hashtable)Data.Instance.ht.toJson ().hashtableFromJson ();
		Receive ("{\"Command\":\"Resynch\",\"MatchId\":\"match_9\",\"Game\":" + dealt.toJson () + "}");
		Assert.Equal (1, from.Troops);
		Assert.Equal (You, Game.GetActivePlayer ());
		Act (0, "END_TURN_ACTION");
		Assert.NotEqual (You, Game.GetActivePlayer ());
	}

	[Fact]
	public void HandleBotQuitTimerAndAReconnectToAMatchAlreadyOver ()
	{
		GameViewController gvc = Match ();
		Player cpu = Game.GetPlayerWithId ("cpu_2");
		var bot = cpu.GetComponent<CPUPlayerController> ();
		Assert.False (bot.enabled);
		Assert.Contains ("{\"Command\":\"HandleBotOk\"}", Receive ("{\"Command\":\"HandleBot\",\"ControllerId\":\"me\",\"BotId\":\"cpu_2\"}"));
		Assert.True (bot.enabled);
		Assert.DoesNotContain ("HandleBotOk", Receive ("{\"Command\":\"HandleBot\",\"ControllerId\":\"you\",\"BotId\":\"cpu_2\"}"));
		Assert.False (bot.enabled);

		Receive ("{\"Command\":\"PlayerQuit\",\"Player\":\"you\"}");
		Assert.True (You.Lost);
		Assert.Equal (LostReason.LOST_REASON_DISCONNECT, You.LostReason);
		Assert.Equal ("El general <color=#FFFFFF>You</color> abandonó la partida", Play.Find<AlertViewController> ().label.text.Replace (ColorManager.getHexColor (You.colorId), "#FFFFFF"));
		Assert.False (Game.Finished);

		// Pings unanswered: the client reconnects; the server says it is not in the match any more.
		string printed = ServerFixture.Printed (() => EngineLoop.RunUntil (() => gvc.reconnectPanel.activeSelf, 30));
		Assert.Contains ("Reconnecting... (1 attempts)", printed);
		Receive ("{\"Command\":\"Connected\",\"RoomId\":\"nomansland\"}");
		Assert.False (gvc.reconnectPanel.activeSelf);
		Assert.Equal ("La partida ya terminó", Play.Find<AlertViewController> ().label.text);
	}

	[Theory]
	[InlineData ("me", "you", 2, "¡Derrotaste a todos tus enemigos!")]
	[InlineData ("you", "me", 2, "Perdiste. Ganó el general <color=#FFFFFF>You</color>")]
	[InlineData ("you", "me", 1, "Fuiste expulsado por inactividad")]
	[InlineData ("you", "cpu_2", 3, "El general <color=#FFFFFF>You</color> cumplió su objetivo secreto")]
	public void GameOverSetsThePointsAndTellsHowItEnded (string winner, string loser, int reason, string told)
	{
		Match (1);
		Receive ("{\"Command\":\"GameOver\",\"MatchId\":\"match_9\",\"GameOverPoints\":{\"PlayerPointsArray\":[{\"playerId\":\"me\",\"pointsGained\":"
			+ (winner == "me" ? 7 : 2) + "},{\"playerId\":\"you\",\"pointsGained\":3},{\"playerId\":\"cpu_2\",\"pointsGained\":1}]},\"Winner\":\""
			+ winner + "\",\"Loser\":\"" + loser + "\",\"LostReason\":" + reason + "}");
		Assert.True (Game.Finished);
		Assert.Equal (winner, Game.winner.playerId);
		Assert.Equal ((LostReason)reason, Game.GetPlayerWithId (loser).LostReason);
		Assert.Equal (winner == "me" ? 7 : 2, Me.points);
		string label = Play.Find<AlertViewController> ().label.text.Replace (ColorManager.getHexColor (You.colorId), "#FFFFFF");
		Assert.Equal (told, label);
	}
}
