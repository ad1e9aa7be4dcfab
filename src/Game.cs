/*
 * Holds the turn and round state of a multi-player nation game as a Unity component: the player
 * list, the active player index, the round phase, the card deck and the achievement counters.
 * StartGame opens the first reinforcement round and starts the active player's turn. Each EndTurn
 * call ends that turn, runs the end-of-round achievement checks, moves the index past players who
 * have lost, and steps the phase from first reinforcements through second reinforcements and a
 * first attack round into normal rounds, raising OnRoundFinish where a round completes.
 * CheckIfFinished decides the winner, and SaveState and UpdateState move the whole state to and
 * from a Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

public class Game : MonoBehaviour
{
	public GameViewController gvc;
	public Map map;

	private GameType gameType;
	public int turnNoAds;

	private TurnType turnType;

	private RotationType rotationType;

	private int initialTroopCountPerNation;
	public int humanPlayersOnGame;

	private RoundType roundType;
	public bool hasShownPublicityThisRound;

	public int roundNumber;

	/// <summary>
	/// Starts at 2 and is overwritten from saved state by UpdateState.
	/// </summary>
	public int nationsPerReinforcementRatio = 2;

	public Game()
	{

	}

	private List<Player> players;

	private bool finished;

	/// <summary>
	/// Index into players of the player whose turn it is; EndTurn wraps it modulo players.Count.
	/// </summary>
	public int playersTurnIndex;

	/// <summary>
	/// Index at which the current round began; a round is complete when the advancing turn index
	/// comes back to it.
	/// </summary>
	private int roundStartPlayerIndex;

	public Player lastPlayerThatLost;
	public Player winner;
	public winReason winReason;

	// Event which invokes when the game has ended
	public delegate void OnGameDidFinish( Game game );
	public event OnGameDidFinish OnGameDidFinishEvent;

	// Event which invokes when the round ends
	public delegate void OnRoundFinishDelegate( int lastPlayer );
	public event OnRoundFinishDelegate OnRoundFinish;

	public int difficulty;

	/// <summary>
	/// Nation that held the most troops at the last round end, and how many further consecutive
	/// round ends it kept that lead.
	/// </summary>
	public Nation mostArmiesNation;
	public int turnsHeld;

    public static Game Instance
    {
        get
        {
            // Searches the scene with FindObjectOfType on every access instead of caching, and
            // yields null when no Game exists.
            return FindObjectOfType(typeof(Game)) as Game;
        }
    }


	
	public GameType GameType {
		get { return gameType; }
		set { gameType = value; }
	}
	public TurnType TurnType {
		get { return turnType; }
		set { turnType = value; }
	}

    public RotationType RotationType
    {
        get { return rotationType; }
        set { rotationType = value; }
    }

	public int InitialTroopCountPerNation {
		get { return initialTroopCountPerNation; }
		set { initialTroopCountPerNation = value; }
	}
	
	public RoundType RoundType {
		get { return roundType; }
		set { roundType = value; }
	}

	public int RoundNumber {
		get { return roundNumber; }
		set { roundNumber = value; }
	}

	public List<Player> Players {
		get { return players; }
		set { players = value; }
	}
	public bool Finished {
		get { return finished; }
		set { finished = value; }
	}

    public bool isAttackTurn;

	public void StartGame() {
        this.RoundType = RoundType.FIRST_REINFORCEMENTS_ROUND;
        isAttackTurn = false;
		this.RoundNumber = 0;

		if(gameType == GameType.OBJECTIVE_GAME_TYPE)
		{
			if(gvc.OnlineGame || humanPlayersOnGame == 1)
			{
				gvc.ShowObjective();
			}
		}

		if(!Data.Instance.online)
		{
			// Zeroes the offline statistics in PlayerPrefs for player slots 0 to 5.
			for(int index = 0; index < 6; index ++)
			{
				PlayerPrefs.SetInt("Player" + index + "ExchangesMadeOffline", 0);
				PlayerPrefs.SetInt("Player" + index + "PointsOffline", 0);
				PlayerPrefs.SetInt("Player" + index + "DeadOffline", 0);
			}
		}
		
		
		// StartGame does not reset playersTurnIndex, so it must already point at the first player
		// before this call.
		GetActivePlayer().StartTurn();
	}

	/// <summary>
	/// Only acts on the last turn of a round, before EndTurn advances the index: with 4 players and
	/// round start 0, the turn of index 3 passes because (3 + 1) % 4 == 0.
	/// </summary>
	public void CheckMostArmiesInCountryAchievement(Player player)
	{
		// Check for "Most armies in country" achievement 
		if ((playersTurnIndex + 1) % players.Count == roundStartPlayerIndex)
		{       
			// Needs at least one nation. The strict comparison keeps the earliest nation in map
			// order on ties.
			Nation mostArmiesNow = map.nations[0];
			foreach (Nation n in map.nations)
			{
				if (n.troops > mostArmiesNow.troops)
				{
					mostArmiesNow = n;
				}
			}
			// A new leader resets the count to 0, so achievement 16 goes to the owner after the
			// same nation leads at three further round ends; the count keeps rising afterwards, so
			// it fires once per streak.
			if (mostArmiesNow != mostArmiesNation)
			{
				mostArmiesNation = mostArmiesNow;
				turnsHeld = 0;
			}
			else
			{
				turnsHeld++;
			}

			if (turnsHeld == 3)
			{
				
				AchievementManager.Instance.setAchievement(16, mostArmiesNation.Owner);
			}
		}
	}

	public void CheckNeutralPlayer()
	{
		// Same end-of-round test as the troop check; the attack flags therefore cover one whole
		// round.
		if ((playersTurnIndex + 1) % players.Count == roundStartPlayerIndex)
		{       
			// Check for NEUTRAL PLAYER achievement for all players at once
			foreach(Player p in Players)
			{
				
					// check for NEUTRAL PLAYER
				if (gvc.IsPlayerLocal(p))
				{
					// Grants achievement 6 only to local players who neither attacked nor were
					// attacked during a normal round.
					if (!p.hasAttacked && !p.hasBeenAttacked && this.RoundType == RoundType.NORMAL_ROUND)
					{
						AchievementManager.Instance.setAchievement(6, p);								
					}
				}
				// Flags are cleared for every player, local or not, so the next round starts
				// fresh.
				p.hasAttacked = false;
				p.hasBeenAttacked = false;
				
			}
		}
	}
	
	public void EndTurn() {
		Player player = GetActivePlayer();
		player.EndTurn();

		// These checks must run before the index advances, because they compare the next index
		// with the round start.
		CheckMostArmiesInCountryAchievement(player);
		CheckNeutralPlayer();

		// Check for the end of the game
		if (finished) {
			// A finished game neither advances the index nor starts another turn.
			return;
		}


		if (this.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND) {
			// The do-while moves at least one seat and keeps going past players who have lost.
			// Reaching the start index switches the phase; the start index keeps its value even
			// when that seat has lost, so the next wrap is still detected.
			do {
				playersTurnIndex = (playersTurnIndex + 1) % players.Count;
				if (playersTurnIndex == roundStartPlayerIndex) {
					this.RoundType = RoundType.SECOND_REINFORCEMENTS_ROUND;
					// Round numbers run 0 in the second reinforcement round, 1 in the first attack
					// round and 2 when normal rounds begin.
					this.RoundNumber = 0;
					turnNoAds++;
					roundStartPlayerIndex = playersTurnIndex;
				}
			} while (GetActivePlayer().Lost);

		} else if (this.RoundType == RoundType.SECOND_REINFORCEMENTS_ROUND) {
			do {
				playersTurnIndex = (playersTurnIndex + 1) % players.Count;
				if (playersTurnIndex == roundStartPlayerIndex) {
                    this.RoundType = RoundType.FIRST_ATTACK_ROUND;
					this.RoundNumber++;
					turnNoAds++;
					roundStartPlayerIndex = playersTurnIndex;
				}
			} while (GetActivePlayer().Lost);
        }
        else if( this.RoundType == RoundType.FIRST_ATTACK_ROUND )
        {
            do
            {
                playersTurnIndex = (playersTurnIndex + 1) % players.Count;
                if (playersTurnIndex == roundStartPlayerIndex)
                {
                    this.RoundType = RoundType.NORMAL_ROUND;
                    this.RoundNumber++;
                    turnNoAds++;
                    roundStartPlayerIndex = playersTurnIndex;

                    //Trigger round end only if count of players >2
                    if (GetAlivePlayersCount() > 2)
                    {
                        if (OnRoundFinish != null)
                        {
                            OnRoundFinish(players.Count - 1);
                        }
                    }
                    else if (OnRoundFinish != null)
                    {
                        OnRoundFinish(7);
                    }				
                }
            } while (GetActivePlayer().Lost);
        }
		else if (this.RoundType == RoundType.NORMAL_ROUND) {
			do {
				playersTurnIndex = (playersTurnIndex + 1) % players.Count;
				if (playersTurnIndex == roundStartPlayerIndex) 
                {
					// With classic rotation, a wrap counts as a finished round under classic turns
					// only when isAttackTurn is set, since isAttackTurn flips on every wrap. Under
					// digital turns every wrap counts. With other rotations roundNumber is not
					// raised here.
					if (GameViewController.Instance.game.RotationType == RotationType.CLASSIC_ROTATION_TYPE) 
                    {
                        // Round is complete only when we have an attack turn
                        if ((isAttackTurn && GameViewController.Instance.game.TurnType == TurnType.CLASSIC_TURN_TYPE) || (GameViewController.Instance.game.turnType == TurnType.DIGITAL_TURN_TYPE))
                        {
						roundNumber++;
						turnNoAds++;
						// Trigger round end only if count of players >2
						if (GetAlivePlayersCount() > 2) 
                        {
                                    if (GetActivePlayer().Lost)
                                    {
                                        if (OnRoundFinish != null)
                                        {
                                            OnRoundFinish(playersTurnIndex + 1 );
                                        }
                                    }
                                    else if (OnRoundFinish != null)
                                    {
                                        OnRoundFinish(playersTurnIndex);
                                    }

                                        // Steps past the player at the start index, so the next
                                        // round opens with the next living player. With three
                                        // living players and start 0, player 2 ends, the index
                                        // wraps to 0 and moves on to 1, which becomes the new
                                        // start.
                                        do
                                        {
                                            playersTurnIndex = (playersTurnIndex + 1) % players.Count;
                                        } while (GetActivePlayer().Lost);

						} 
                        else if (OnRoundFinish != null) 
                        {
							OnRoundFinish(7);
						}				
						}

					}

                    isAttackTurn = !isAttackTurn;
					// Clears the once-per-round publicity flag on each wrap, whether or not the
					// round counted.
					hasShownPublicityThisRound = false;
					roundStartPlayerIndex = playersTurnIndex;
				}
			} while (GetActivePlayer().Lost);
		}
		// Starts the turn of whichever living player the loops settled on.
		GetActivePlayer().StartTurn();
	}

    // Get the player that is currently running its turn
    public Player GetActivePlayer() {
		return players[playersTurnIndex];
	}

	/// <summary>
	/// Linear search that returns the first player with a matching id, or null.
	/// </summary>
	public Player GetPlayerWithId(string playerId) {
		foreach (Player player in players) {
			if (player.playerId == playerId) {
				return player;
			}
		}
		return null;
	}

	public Player GetPlayerWithName(string playerName) {
		foreach (Player player in players) {
			if (player.playerName == playerName) {
				return player;
			}
		}
		return null;
	}

	/// <summary>
	/// First player with the given color id, or null.
	/// </summary>
	public Player GetPlayerWithColorId(int colorId) {
		foreach (Player player in players) {
			if (player.colorId == colorId) {
				return player;
			}
		}
		return null;
	}

	// Check if the game is over or not
	public void CheckIfFinished() {

		// Counts players who have not lost and remembers the last one, which becomes the winner;
		// it stays null if every player has lost.
		int playersAlive = 0;
		Player player = null;

		foreach (Player o in players) {
			if (!o.Lost) {
				playersAlive++;
				player = o;
			}
		}

		if (playersAlive <= 1) 
        {
			finished = true;
			winner = player;

            // If it is an offline game then give points
            if (gvc.OnlineGame == false) {
                // Offline winners get 5 points plus one per other player: 4 players give 5 + 3 =
                // 8.
                winner.points += 5 + (players.Count - 1);
                if (Data.Instance.online == false)
				{
					// The offline key uses the winner's playerId.
					PlayerPrefs.SetInt("Player" + winner.playerId + "PointsOffline", winner.points);
				}
            }
            winReason = winReason.ELIMINATION;
		}

		// Raised on every call once finished is set, not only the first.
		if (finished && OnGameDidFinishEvent != null) {
			OnGameDidFinishEvent(this);
		}
		
	}
	
	public int GetPlayerLostCount() {
		int lostCount = 0;
		foreach (Player player in players) {
			if (player.Lost) {
				lostCount++;
			}
		}
		return lostCount;
	}

	/// <summary>
	/// Deals every nation at random, one per player in turn, starting from the last player and
	/// moving backwards. With 5 nations and 2 players, player 1 gets 3 and player 0 gets 2.
	/// NationsOwned is appended to, not cleared.
	/// </summary>
	public void GiveOutNationsToPlayers() { 
		List<Nation> nationsToDeal = new List<Nation>();
		foreach(Nation n in map.nations) {
			nationsToDeal.Add(n);
		}
		int selectedPlayerIndex = players.Count - 1;
		while (nationsToDeal.Count > 0) {
			Player player = players[selectedPlayerIndex];
			// The integer overload of Random.Range excludes the maximum, so any remaining nation
			// can be picked.
			int selectedNationIndex = UnityEngine.Random.Range(0, nationsToDeal.Count);
			Nation nation = nationsToDeal[selectedNationIndex];
			nation.Owner = player;
			player.NationsOwned.Add(nation);
			nationsToDeal.RemoveAt(selectedNationIndex);
			selectedPlayerIndex--;
			if (selectedPlayerIndex < 0) {
				selectedPlayerIndex = players.Count - 1;
			}
			nation.Troops = initialTroopCountPerNation;
		}
	}

	public List<Card> cardsList;

	/// <summary>
	/// Builds one card per nation, copies the nation's card type and shuffles the deck;
	/// currentCardIndex is left unchanged.
	/// </summary>
	public void CreateCards() {
		cardsList = new List<Card>();
		foreach(Nation n in map.nations) {
			Card card = new Card();
			card.Nation = n;
			card.CardType = n.cardType;
			cardsList.Add(card);
		}
		ShuffleList(cardsList);
	}

	/// <summary>
	/// Swaps each position with a random one at or after it (a Fisher–Yates shuffle), so earlier
	/// positions are not revisited.
	/// </summary>
	private void ShuffleList(List<Card> cards) {
		for (int i = 0; i < cards.Count; i++) {
			Card temp = cards[i];
			int randomIndex = UnityEngine.Random.Range(i, cards.Count);
			cards[i] = cards[randomIndex];
			cards[randomIndex] = temp;
		}
	}

	public int currentCardIndex;

	/// <summary>
	/// Walks the deck from currentCardIndex and skips cards a player holds. At least one card must
	/// be free, or the loop never returns.
	/// </summary>
	public Card PickCard() 
	{
		while (true) {
			Card card = cardsList[currentCardIndex];
			currentCardIndex++;
			// On reaching the end, the deck is reshuffled and restarted, but the card already
			// taken is still returned if it is free.
			if (cardsList.Count == currentCardIndex) {
				ShuffleList(cardsList);
				currentCardIndex = 0;
				UnityEngine.Debug.Log("Empty stack of cards. Reshuffling");
			}
			if (card.HeldByPlayer == false) {
				return card;
			}
		}
	}

	/// <summary>
	/// First card whose nation has the given id, or null.
	/// </summary>
	public Card GetCardForNation(int nationId) {
		foreach (Card card in cardsList) {
			if (card.Nation.nationId == nationId) {
				return card;
			}
		}
		return null;
	}

	public void PrintCards() {
		string output = string.Empty;
		foreach (Card card in cardsList) {
			if (output.Length > 0) {
				output += ", ";
			}
			output += card.Nation.nationId;
			if (card.HeldByPlayer == true) {
				output += " (held)";
			}
		}
		UnityEngine.Debug.Log("GAME CARD LIST=[" + output + "] DECK INDEX=" + currentCardIndex);
	}

	public int GetAlivePlayersCount() { // used to determine if round finish should be fired
		int count = 0;
		foreach (Player player in players) {
			if (!player.Lost) {
				count++;
			}
		}
		return count;
	}
	
	public int GetAlivePlayersHumanCount() {
		int count = 0;
		foreach (Player player in players) {
			if (!player.Lost && (player.playerType == PlayerType.HUMAN_PLAYER_TYPE)) {
				count++;
			}
		}
		return count;
	}





	/// <summary>
	/// Loads the map first, then cards and players. Cards and players are created only when their
	/// lists are still null, so later calls only refresh existing objects.
	/// </summary>
	public void UpdateState(Hashtable gameHt) {
		map.UpdateState((Hashtable)(gameHt["map"]));// Import the map state + nation states
		
		// import cards only at load time
		ArrayList cardHts = (ArrayList)(gameHt["cards"]);
		if (cardsList == null) {
			cardsList = new List<Card>();
			foreach (Hashtable cardHt in cardHts) {
				Card card = new Card();
				card.game = this;
				card.UpdateState(cardHt);
				cardsList.Add(card);
			}
		}
		
		// import players only at load time
		if (players == null) {
			players = new List<Player>();
			ArrayList playersList = (ArrayList)gameHt["players"];
			foreach (Hashtable pHt in playersList) {
				int colorId = int.Parse(pHt["colorId"].ToString());
				int type = int.Parse(pHt["type"].ToString());
				GameObject playerObject = new GameObject("Player " + colorId);
				Player player = playerObject.AddComponent<Player>();
				player.colorId = colorId;
				if (type == 0) {
					// Counts entries of type 0 without resetting the counter first.
					humanPlayersOnGame++;
				}
				player.game = this;
				players.Add(player);
			}
		}
		
		
		// Clears every owner before the players import their own state.
		for (int i = 0; i < map.nations.Length; i++) {
			Nation nation = map.nations[i];
			nation.Owner = null;
		}
		
		for (int i = 0; i < players.Count; i++) {
			Player player = players[i];
			// Players are matched to saved entries by position, so the list order must match the
			// saved order.
			Hashtable pHt = ((ArrayList)gameHt["players"])[i] as Hashtable;
			player.UpdateState(pHt);
		}

		// Import game state
		gameType = (GameType)int.Parse(gameHt["gameType"].ToString());
		// Missing turnType, rotationType and isAttackTurn fall back to digital, classic and false.
		// The keys read without a ContainsKey check must be present.
		turnType = (TurnType)(gameHt.ContainsKey("turnType") ? int.Parse(gameHt["turnType"].ToString()) : (int)TurnType.DIGITAL_TURN_TYPE);

		if (gameHt.ContainsKey("rotationType"))
		{
			rotationType = (RotationType)int.Parse(gameHt["rotationType"].ToString());
		}
		else
		{
			rotationType = RotationType.CLASSIC_ROTATION_TYPE;
		}

        isAttackTurn = gameHt.ContainsKey("isAttackTurn") && bool.Parse(gameHt["isAttackTurn"].ToString());

		initialTroopCountPerNation = int.Parse(gameHt["initialTroopCountPerNation"].ToString());
		playersTurnIndex = int.Parse(gameHt["playersTurnIndex"].ToString());
		roundNumber = int.Parse(gameHt["roundNumber"].ToString());
		roundType = (RoundType)int.Parse(gameHt["roundType"].ToString());
		roundStartPlayerIndex = int.Parse(gameHt["roundStartPlayerIndex"].ToString());
		nationsPerReinforcementRatio = int.Parse(gameHt["nationsPerReinforcementRatio"].ToString());
		if (gameHt.ContainsKey("lastPlayerThatLost")) {
			lastPlayerThatLost = GetPlayerWithId(gameHt["lastPlayerThatLost"].ToString());
		} else {
			lastPlayerThatLost = null;
		}
		currentCardIndex = int.Parse(gameHt["currentCardIndex"].ToString());
		// Restores the action counter of the shared ActionFactory together with the game.
		ActionFactory.Instance.lastActionId = int.Parse(gameHt["lastActionId"].ToString());
	}
	

	
	/// <summary>
	/// Writes the keys that UpdateState reads. The locals named map and cardsList hide the fields,
	/// which is why the fields are reached through this.
	/// </summary>
	public void SaveState(Hashtable gameHt) {
		
		// export map
		Hashtable map = new Hashtable();
		this.map.SaveState(map);
		gameHt["map"] = map;
		
		// export cards
		ArrayList cardsList = new ArrayList();
		foreach (Card card in this.cardsList) {
			Hashtable cHt = new Hashtable();
			card.SaveState(cHt);
			cardsList.Add(cHt);
		}
		gameHt["cards"] = cardsList;

		
		// export players
		ArrayList playersList = new ArrayList();
		foreach (Player player in this.players) {
			Hashtable pHt = new Hashtable();
			player.SaveState(pHt);
			playersList.Add(pHt);
		}
		gameHt["players"] = playersList;
		
		gameHt["playersTurnIndex"] = playersTurnIndex;
		gameHt["roundType"] = (int) roundType;
		gameHt["roundNumber"] = roundNumber;
		gameHt["roundStartPlayerIndex"] = roundStartPlayerIndex;
		gameHt["nationsPerReinforcementRatio"] = nationsPerReinforcementRatio;

		gameHt["gameType"] = (int) gameType;
		gameHt["turnType"] = (int) turnType;
		gameHt["rotationType"] = (int) rotationType;
		// Stored as text, which is the form bool.Parse reads back.
		gameHt["isAttackTurn"] = isAttackTurn.ToString();

		gameHt["initialTroopCountPerNation"] = initialTroopCountPerNation;
		
		gameHt["finished"] = finished;
		// Left out when nobody has lost, which UpdateState reads back as null.
		if (lastPlayerThatLost != null) {
			gameHt["lastPlayerThatLost"] = lastPlayerThatLost.playerId;
		}

		gameHt["currentCardIndex"] = currentCardIndex;
		gameHt["lastActionId"] = ActionFactory.Instance.lastActionId;
	}
	
	
	
	
}
