/*
 * Holds one participant's game state: owned nations, cards, reinforcements, phase, loss status and
 * per-game counters. StartTurn picks the phase and reinforcement count from the game's round type,
 * and EndTurn checks achievements before raising its event. Update runs queued PlayerActions one
 * at a time from the front of actionQueue. SaveState and UpdateState move the state to and from a
 * Hashtable with matching keys, storing nations and cards as nation ids that are resolved again
 * through game.map and game. Awake creates every list, so the other methods can rely on them being
 * non-null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Player : MonoBehaviour {

	/// <summary>
	/// Raised from Update when an action finishes, from StartTurn, from EndTurn and from
	/// SetPlayerLost respectively.
	/// </summary>
	public delegate void OnActionDidExecute(PlayerAction action);
	public delegate void OnPlayerDidStartTurn(Player player);
	public delegate void OnPlayerDidEndTurn(Player player);
	public delegate void OnPlayerDidLose(Player player);

	public Image PlayerAvatar;
	
	//Persisted variables
	public string playerId;
	/// <summary>
	/// NationsOwned returns this same list, not a copy, so callers iterate the live set;
	/// SetPlayerLost and UpdateState clear and refill it.
	/// </summary>
	private List<Nation> nationsOwned;
	public int exchangesMade = 0;
	/// <summary>
	/// ObjectiveManager maps destroy objectives to a player as ObjectiveId.DESTROY_RED_PLAYER +
	/// colorId, so colorId doubles as the destroy target index.
	/// </summary>
	public int colorId;
	/// <summary>
	/// checkObjectiveAchieved grants a destroy objective only when the target has Lost and this
	/// field equals the objective holder.
	/// </summary>
	public Player killer;
	/// <summary>
	/// Filled in SetPlayerLost from game.GetPlayerLostCount, read before this player is flagged
	/// lost.
	/// </summary>
	public int killOrder;
	/// <summary>
	/// Increased by one at every StartTurn; offline it is written back to PlayerPrefs under the
	/// same key Start reads.
	/// </summary>
	public int points;
	public string playerName;
	public bool hasAttacked;
	public bool hasBeenAttacked = false;
	public PlayerType playerType;
	/// <summary>
	/// Cleared at each StartTurn; CheckEndTurnAchievements compares its count with the number of
	/// other players.
	/// </summary>
	public List<Player> attackedByInTurn;
	private int reinforcements = 0;
	/// <summary>
	/// Set false when a turn opens in the attack phase and true when a normal round opens with
	/// reinforcements.
	/// </summary>
	public bool attackedThisTurn = false;
	public PlayerPhase phase = PlayerPhase.NOTHING;
	/// <summary>
	/// Cleared at each StartTurn and scanned at turn end to collect the distinct continents
	/// conquered.
	/// </summary>
	public List<Nation> conqueredNationsInTurn;

	//Achievements being computed in the game, when the game is finished these will be saved in the platform.
	public List<int> achievementsThisGame;
	//Used to check which objective has a player with
	public int objectiveId;
	//Not persisted variables
	public Game game;

	// O número de nações conquistadas pelo jogador neste turno
	private int numberOfConqueredNationsInTurn = 0;

	// O número de nações conquistadas pelo jogador neste jogo
	private int numberOfConqueredNationsInGame = 0;

	// O número de nações perdidas pelo jogador neste jogo
	private int numberOfNationsLostInGame = 0;

	// O número de troops perdidas pelo jogador neste jogo
	private int numberOfTroopsLostInGame = 0;
	
	// O número de troops matadas pelo jogador neste jogo
	private int numberOfTroopsKilledInGame = 0;
	/// <summary>
	/// Saved as the nation id of each card and rebuilt with game.GetCardForNation; emptied when the
	/// player loses.
	/// </summary>
	private List<Card> cards;
	public bool hasReceivedCardThisTurn = false;
	private bool pickedCard = false;
	/// <summary>
	/// Writable only through SetPlayerLost or UpdateState; the Lost property has no setter.
	/// </summary>
	private bool lost = false;
	private LostReason lostReason = LostReason.NO_REASON;
	/// <summary>
	/// Saved only when non-null, so a load without the key keeps whatever value was already here.
	/// </summary>
	private Nation lastConqueredNation;
	// A última nação que atacou o jogador
	private Nation lastAttackingNation;
	// A agressividade deste jogador utilizado ao distribuir exércitos. Define se ele distribui em mais nações para defender ou menos nações para atacar.
	private float agressiveness;
	/// <summary>
	/// FIFO queue; only the first entry is worked on, in Update.
	/// </summary>
	public List<PlayerAction> actionQueue;

	// Models observers and events...
	public event OnActionDidExecute OnActionDidExecuteEvent;
	public event OnPlayerDidStartTurn OnPlayerDidStartTurnEvent;
	public event OnPlayerDidEndTurn OnPlayerDidEndTurnEvent;
	public event OnPlayerDidLose OnPlayerDidLoseEvent;

	// MARK: PROPERTIES

	public List<Nation> NationsOwned {
		get { return nationsOwned; }
	}

	public int Reinforcements {
		get {
			return reinforcements;
		}
		set {
			reinforcements = value;
		}
	}

	public PlayerPhase PlayerPhase {
		get {
			return phase;
		}
		set {
			phase = value;
		}
	}
	
	public int NumberOfConqueredNationsInTurn {
		get {
			return numberOfConqueredNationsInTurn;
		}
		set {
			numberOfConqueredNationsInTurn = value;
		}
	}
	
	public int NumberOfConqueredNationsInGame {
		get {
			return numberOfConqueredNationsInGame;
		}
		set {
			numberOfConqueredNationsInGame = value;
		}
	}
	
	public int NumberOfNationsLostInGame {
		get {
			return numberOfNationsLostInGame;
		}
		set {
			numberOfNationsLostInGame = value;
		}
	}

	public int NumberOfTroopsLostInGame {
		get {
			return numberOfTroopsLostInGame;
		}
		set {
			numberOfTroopsLostInGame = value;
		}
	}

	public int NumberOfTroopsKilledInGame {
		get {
			return numberOfTroopsKilledInGame;
		}
		set {
			numberOfTroopsKilledInGame = value;
		}
	}

	public List<Card> Cards {
		get {
			return cards;
		}
	}

	public bool PickedCard {
		get {
			return pickedCard;
		}
		set {
			pickedCard = value;
		}
	}

	public bool Lost {
		get {
			return lost;
		}
	}

	public LostReason LostReason {
		get {
			return lostReason;
		}
	}

	public Nation LastConqueredNation {
		get {
			return lastConqueredNation;
		}
		set {
			lastConqueredNation = value;
		}
	}
	
	public Nation LastAttackingNation {
		get {
			return lastAttackingNation;
		}
		set {
			lastAttackingNation = value;
		}
	}
	
	public float Agressiveness {
		get {
			return agressiveness;
		}
		set {
			agressiveness = value;
		}
	}

	public List<PlayerAction> ActionQueue {
		get {
			return actionQueue;
		}
	}

	// MARK: Initialization and Setup

	void Awake() {
		// Every list is created here, before Start, StartTurn or UpdateState touch them.
		this.achievementsThisGame = new List<int> ();
		this.conqueredNationsInTurn = new List<Nation>();
		this.attackedByInTurn = new List<Player> ();
		this.nationsOwned = new List<Nation>();
		actionQueue = new List<PlayerAction>();
		cards = new List<Card>();
		phase = PlayerPhase.NOTHING;
		lostReason = LostReason.NO_REASON;
		attackedThisTurn = false;
	}

	void Start() {
		// Offline only: exchangesMade and points are restored per playerId, defaulting to 0 when
		// no key exists yet.
		if(!Data.Instance.online)
		{
			exchangesMade = PlayerPrefs.GetInt("Player"+playerId+"ExchangesMadeOffline", 0);
			points = PlayerPrefs.GetInt("Player"+playerId+"PointsOffline", 0);
		}
	}

	// MARK: Flow functions

	public void StartTurn() {
		this.conqueredNationsInTurn.Clear();
		this.attackedByInTurn.Clear ();
		hasReceivedCardThisTurn = false;
		this.points++;
		if(!Data.Instance.online)
		{
			PlayerPrefs.SetInt("Player"+playerId+"PointsOffline", points);
		}
		// Zeroed first so every branch starts from 0; the first attack round and the classic
		// attack turn leave it at 0.
		Reinforcements = 0;
		if (game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND) {
			// The objective is shown only for an objective game played offline by a human, when
			// humanPlayersOnGame is not 1.
			if (game.GameType == GameType.OBJECTIVE_GAME_TYPE && !GameViewController.Instance.OnlineGame && playerType == PlayerType.HUMAN_PLAYER_TYPE && game.humanPlayersOnGame != 1) {
				GameViewController.Instance.ShowObjective ();
			}
			Reinforcements = game.map.initialReinforcementCount;
			phase = PlayerPhase.REINFORCEMENTS;
		} else if (game.RoundType == RoundType.SECOND_REINFORCEMENTS_ROUND) {
			Reinforcements = game.map.minRoundReinforcementCount;
			phase = PlayerPhase.REINFORCEMENTS;
		} else if (game.RoundType == RoundType.NORMAL_ROUND) {
			// Fires on every third round: roundNumber 2, 5, 8 give (roundNumber+1) % 3 == 0.
			if(playerType == PlayerType.HUMAN_PLAYER_TYPE && (game.roundNumber+1) % 3 == 0)		{
				bool fnaShown = PlayerPrefs.HasKey ("fnaInGame");
				PublicityController.Instance.ShowPublicity(fnaShown, PlacementsEnum.IN_GAME, "In-Game Ad", true);
			}
			// In a classic attack turn the player goes straight to ATTACK with no reinforcements,
			// and the card exchange button is hidden.
			if (GameViewController.Instance.game.isAttackTurn && GameViewController.Instance.game.TurnType == TurnType.CLASSIC_TURN_TYPE) {
				attackedThisTurn = false;
				phase = PlayerPhase.ATTACK;
				GameViewController.Instance.CardExchangeButton.SetActive (false);

			} else {
				// Half the owned nations, rounded down by integer division, with
				// minRoundReinforcementCount as floor: 13 nations and a minimum of 3 give max(6,
				// 3) = 6, while 4 nations give max(2, 3) = 3.
				Reinforcements += Mathf.Max (nationsOwned.Count / 2, game.map.minRoundReinforcementCount);
				phase = PlayerPhase.REINFORCEMENTS;	
				attackedThisTurn = true;
				if (GameViewController.Instance.IsPlayerLocal (this)) {
					AchievementManager ach = AchievementManager.Instance;
					// Only for local players: achievement 14 when the count equals the minimum
					// exactly, 15 from 21 upward, which needs at least 42 owned nations unless the
					// minimum is itself 21 or more.
					if (Reinforcements == game.map.minRoundReinforcementCount) {
						ach.setAchievement (14, this);				
					}
					if (Reinforcements >= 21) {
						ach.setAchievement (15, this);				
					}
				}
			}
		} else if (game.RoundType == RoundType.FIRST_ATTACK_ROUND) {
			phase = PlayerPhase.ATTACK;
		}
		// Per-turn counters are reset before OnPlayerDidStartTurnEvent fires, so listeners see the
		// fresh values.
		NumberOfConqueredNationsInTurn = 0;
		ResetNumberOfTroopsReceivedInOwnedNations();
		if(OnPlayerDidStartTurnEvent != null) {
			OnPlayerDidStartTurnEvent(this);
		}
	}

	public void EndTurn() {
		// Achievements are evaluated before OnPlayerDidEndTurnEvent is raised.
		CheckEndTurnAchievements ();
		if(OnPlayerDidEndTurnEvent != null) {
			OnPlayerDidEndTurnEvent(this);
		}
	}

	public void CheckEndTurnAchievements()
	{
		if (GameViewController.Instance.IsPlayerLocal (this)) {
			AchievementManager ach = AchievementManager.Instance;

			// Counts every entry in game.Players; the six continent achievements below run only
			// when it is exactly 6.
			int playersRemaining = game.Players.Count;
			bool asia = false;
			bool europa = false;
			bool america = false;
			bool amenorte = false;
			//Check if the player has attacked everyone in the game, if he has achivement unlocked.
			if (game.Players.Count - 1 == attackedByInTurn.Count)
			{
				// Granted when attackedByInTurn holds as many entries as there are other players.
				ach.setAchievement(5, this);
			}
			//Check Islands of the map
			if(game.map.islandsOwner(this))
			{
				ach.setAchievement(18,this);
			}
			//Check if the player has conquered continents in only one turn
			List<Continent> contConqueredInTurn = new List<Continent>();
			// Distinct continents from this turn's conquests; achievement 19 needs that count to
			// equal the length of game.map.continents.
			foreach(Nation nat in conqueredNationsInTurn)
			{
				if(!contConqueredInTurn.Contains(nat.continent))
				{
					contConqueredInTurn.Add(nat.continent);
				}
			}
			if(contConqueredInTurn.Count == game.map.continents.Length)
			{
				ach.setAchievement(19,this);
			}
			//Check the continents owned by the player when the game has 6 players.
			if (playersRemaining == 6) {
				// The flags set here feed the combined achievements: Asia with Europe gives 26,
				// both Americas give 27.
				if (game.map.getContinentByContName(contName.AMENORTE).IsOwnedBy(this)) {
					// North America achievement
					amenorte = true;
					ach.setAchievement(20, this);
				}
				if (game.map.getContinentByContName(contName.EUROPA).IsOwnedBy(this)) {
					// Europe achievement
					europa = true;
					ach.setAchievement(21, this);
				}
				if (game.map.getContinentByContName(contName.AMESUR).IsOwnedBy(this)) {
					// South America achievement
					america = true;
					ach.setAchievement(22, this);
				}
				if (game.map.getContinentByContName(contName.AFRICA).IsOwnedBy(this)) {
					// Africa achievement
					ach.setAchievement(23, this);
				}
				if (game.map.getContinentByContName(contName.ASIA).IsOwnedBy(this)) {
					// Asia achievement
					asia = true;
					ach.setAchievement(24, this);
				}
				if (game.map.getContinentByContName(contName.OCEANIA).IsOwnedBy(this)) {
					// Oceania achievement
					ach.setAchievement(25, this);
				}
				if (asia && europa) {
					// Global Empire achievement
					ach.setAchievement(26, this);
				}
				if (america && amenorte) {
					// Continental Empire achievement
					ach.setAchievement(27, this);
				}
				// Half the map, rounded down: on a 42 nation map, 21 owned nations are enough.
				if (nationsOwned.Count >= game.map.nations.Length / 2)
				{
					// World Empire achievement
					ach.setAchievement(28, this);
				}
			}
		}
	}

	public void AddActionToQueue(PlayerAction action) {
		// Only enqueues; the action starts in a later Update.
		this.actionQueue.Add(action);
	}

	void Update() {
		// One action per frame: Run is called once because Started guards it, and once
		// FullyExecuted the action is dequeued, announced, then its GameObject destroyed, so the
		// next action starts on a later frame.
		if(actionQueue.Count > 0) {
			PlayerAction action = actionQueue[0];
			if(!action.Started) {
				action.Run();
			}
			if(action.FullyExecuted) {
				actionQueue.RemoveAt(0);
				if(OnActionDidExecuteEvent != null) {
					OnActionDidExecuteEvent(action);
				}
				Destroy (action.gameObject);
			}
		}
	}

	/// <summary>
	/// Sets and update the player that has lost, this function performs an update in the user interface.
	/// </summary>
	/// <param name="reason">Reason why he has lost the game(defeted, gaveup, left)</param>
	/// <param name="nationsRemain">If set to <c>true</c> nations remain.</param>
	public void SetPlayerLost(LostReason reason, bool nationsRemain) {
		this.killOrder = game.GetPlayerLostCount ();
		this.lost = true;
		this.lostReason = reason;
		// When nations do not remain, each one is left ownerless with 0 troops, and the list is
		// cleared only after the loop, since clearing it inside foreach would break the
		// enumeration.
		if (!nationsRemain) {
			foreach (Nation nat in this.nationsOwned) {
				nat.Owner = null;
				nat.Troops = 0;
			}
			this.nationsOwned.Clear ();
		}
		// Cards are discarded whether or not the nations remain.
		this.cards.Clear ();
		// lastPlayerThatLost is set before game.CheckIfFinished runs and before the loss event
		// fires.
		game.lastPlayerThatLost = this;
		game.CheckIfFinished();
		if(OnPlayerDidLoseEvent != null) {
			OnPlayerDidLoseEvent(this);
		}
	}

	/// <summary>
	/// Called from StartTurn so each owned nation's received-troops count starts the round at 0.
	/// </summary>
	public void ResetNumberOfTroopsReceivedInOwnedNations() {
		foreach(Nation nat in nationsOwned) {
			nat.NumberOfTroopsReceivedThisRound = 0;
		}
	}

	public int GetTotalNumberOfTroops() {
		int total = 0;
		foreach(Nation nat in nationsOwned) {
			total += nat.Troops;
		}
		return total;
	}

	/// <summary>
	/// Lists only continents whose IsOwnedBy check passes for this player, in map order.
	/// </summary>
	public List<Continent> GetOwnedContinents() {
		List<Continent> ownedContinents = new List<Continent>();
		foreach(Continent cont in game.map.continents) {
			if(cont.IsOwnedBy(this)) {
				ownedContinents.Add(cont);
			}
		}
		return ownedContinents;
	}

	// MARK: Save / Load
	/// <summary>
	/// Updates the state of the game. Used by hashtables.
	/// </summary>
	/// <param name="playerHt">Player hashtable.</param>
	public void UpdateState (Hashtable playerHt) {
		// Parsing through ToString accepts numbers boxed as int, long or string alike.
		colorId = int.Parse (playerHt ["colorId"].ToString ());
		phase = (PlayerPhase)int.Parse(playerHt ["phase"].ToString ());
		playerId = playerHt ["playerId"].ToString ();
		playerName = playerHt ["name"] as string;
		// "type" is optional; when absent, playerType keeps its current value.
		if (playerHt.ContainsKey ("type")) {
			playerType = (PlayerType)int.Parse (playerHt ["type"].ToString ());
		}
		// Ids index game.map.nations directly and must be boxed longs; each nation found gets this
		// player as Owner.
		nationsOwned.Clear ();
		ArrayList nationsOwnedIds = playerHt ["nationsOwnedIds"] as ArrayList;
		foreach (long nationId in nationsOwnedIds) {
			Nation nat = game.map.nations[(int)nationId];
			nationsOwned.Add (nat);
			nat.Owner = this;
		}
		objectiveId = int.Parse (playerHt ["objectiveId"].ToString ());
		cards.Clear();
		// Cards are rebuilt in saved order from the nation id of each card.
		ArrayList cardIds = playerHt["cardIds"] as ArrayList;
		for (int i = 0; i < cardIds.Count; i++) {
			Card card = game.GetCardForNation(int.Parse (cardIds[i].ToString()));
			cards.Add(card);
		}
		reinforcements = int.Parse (playerHt ["reinforcements"].ToString());
		numberOfConqueredNationsInTurn = int.Parse (playerHt ["numberOfConqueredNations"].ToString());
		numberOfConqueredNationsInGame = int.Parse (playerHt ["numberOfConqueredNationsInGame"].ToString());
		numberOfNationsLostInGame = int.Parse (playerHt ["numberOfNationsLostInGame"].ToString());
		numberOfTroopsKilledInGame = int.Parse (playerHt ["numberOfTroopsKilledInGame"].ToString());
		numberOfTroopsLostInGame = int.Parse (playerHt ["numberOfTroopsLostInGame"].ToString());

		// Cast directly, so the stored value must be a boxed bool.
		lost = (bool)playerHt["lost"];
		lostReason = (LostReason)int.Parse(playerHt["lostReason"].ToString());
		// Both nation keys are optional, mirroring SaveState, which writes them only when
		// non-null.
		if (playerHt.Contains ("lastConqueredNation")) {
			lastConqueredNation = game.map.GetNationWithId(int.Parse(playerHt ["lastConqueredNation"].ToString()));
		}
		if (playerHt.Contains ("lastAttackingNation")) {
			lastAttackingNation = game.map.GetNationWithId(int.Parse(playerHt ["lastAttackingNation"].ToString()));
		}
		agressiveness = float.Parse(playerHt["agressiveness"].ToString());
		// CPU players always get a HardCPUPlayerController; game and Player are assigned only when
		// the controller is newly added.
		if(playerType == PlayerType.CPU_PLAYER_TYPE) {
			var cpuController = gameObject.GetComponent<HardCPUPlayerController>(); // Colocando HardCPU sempre
			if(cpuController == null) {
				cpuController = gameObject.AddComponent<HardCPUPlayerController>();
				cpuController.game = game;
				cpuController.Player = this;
			}
		}
		// Any pending actions are discarded after the state has been replaced.
		actionQueue.Clear();
	}

	/// <summary>
	/// Saves the state of the game. All the information is saved in the hashtable given as parameter.
	/// </summary>
	/// <param name="playerHt">Player hashtable.</param>
	public void SaveState (Hashtable playerHt) {
		// Keys mirror UpdateState; "numberOfConqueredNations" holds the per-turn count, and
		// points, exchangesMade, killOrder and killer are not written here.
		playerHt ["colorId"] = colorId;
		playerHt ["playerId"] = playerId;
		playerHt ["type"] = (int)playerType;
		playerHt ["name"] = playerName;
		playerHt ["phase"] = (int)phase;
		playerHt ["objectiveId"] = objectiveId;
		ArrayList nationsOwnedIds = new ArrayList ();
		foreach (Nation nat in nationsOwned) {
			nationsOwnedIds.Add (nat.nationId);
		}
		playerHt ["nationsOwnedIds"] = nationsOwnedIds;
		ArrayList cardIds = new ArrayList();
		foreach (Card card in cards) {
			cardIds.Add(card.Nation.nationId);
		}
		playerHt ["cardIds"] = cardIds;
		playerHt ["reinforcements"] = Reinforcements;
		playerHt["numberOfConqueredNations"] = numberOfConqueredNationsInTurn;
		playerHt["numberOfConqueredNationsInGame"] = numberOfConqueredNationsInGame;
		playerHt["numberOfNationsLostInGame"] = numberOfNationsLostInGame;
		playerHt["numberOfTroopsKilledInGame"] = numberOfTroopsKilledInGame;
		playerHt["numberOfTroopsLostInGame"] = numberOfTroopsLostInGame;

		playerHt["lost"] = lost;
		playerHt["lostReason"] = (int)lostReason;
		if (lastConqueredNation != null) {
			playerHt ["lastConqueredNation"] = lastConqueredNation.nationId;
		}
		if (lastAttackingNation != null) {
			playerHt ["lastAttackingNation"] = lastAttackingNation.nationId;
		}
		playerHt ["agressiveness"] = agressiveness;
	}

	#region RenderFunctions
		
	/// <summary>
	/// Loads the user's profile picture into PlayerAvatar, doing nothing when no avatar Image is
	/// assigned.
	/// </summary>
	private void FindUserCallBack(DorvaVia.User user)
	{
		if (PlayerAvatar != null) {
			ImageDownloader.GetImageByUrl (user.profilePicturePath, PlayerAvatar, null, false, string.Empty);
		}
	}
	#endregion
}
