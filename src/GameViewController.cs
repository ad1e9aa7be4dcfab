/*
 * Runs the in-match screen of a turn-based territory game. Start builds, restores or receives the
 * players from the settings passed in from the previous scene, then wires each player's
 * turn-start, action, end-turn and loss events to handlers that refresh the active
 * LocalPlayerTool, the banners and the status text. Buttons forward to whichever tool is enabled.
 * Local moves are queued on the player and, when online, echoed through SendAction. Offline
 * matches are saved to one file on quit or pause. Online matches take one queued websocket message
 * per frame, and a CONNECTED / RECONNECTING / SYNCHING state decides which incoming commands are
 * honoured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Widow.Ads;
using Widow.Analytics;
using Object = System.Object;

#region Classes

/// <summary>
/// MonoBehaviour that sits in the match scene. Most public fields are serialized scene references
/// that the methods below read or toggle directly.
/// </summary>
public class GameViewController : MonoBehaviour
{
    /// <summary>
    /// Player-change banners spawned for turns that are not local. Each new banner destroys the
    /// GameObjects already listed here and is then appended.
    /// </summary>
    public List<GameObject> slideBanners = new List<GameObject>();

    #region Variables

    /// <summary>
    /// Copied from Data.Instance in Start. It picks the online or offline branch in nearly every
    /// method, including how IsPlayerLocal decides ownership.
    /// </summary>
    private bool online;
    public Transform mapParent;
    public Text StatusLabel;
    public Button StatusButton;
    public Transform iPadStatusButtonPosition;
    public GameObject SlideBannerContainer;
    public GameObject countryNames;
    public InGameMenuViewController igmvc;
    public GameObject incorporacion;
    public Text AddToCountry;
    public Button Plus;
    public Button Minus;
    public Text AvailableUnits;
    public Image countryBanner;
    public Image continentBanner;
    public Text continentBannerText;
    public GameObject okButton;
    /// <summary>
    /// Auto-repeat rate while the plus button is held. Update fires AddTroop once every 1/rate
    /// seconds, so a value of 10 gives one troop every 0.1 s. A value of 0 gives an infinite
    /// interval, so holding never repeats.
    /// </summary>
    public int troopsAddedPerSecond;
    public int troopsSubtractedPerSecond;
    private bool holdingPlus;
    private bool holdingMinus;
    /// <summary>
    /// Seconds accumulated since the last auto-repeat. A release resets it to -1, so after a press
    /// the first repeat waits one extra second. At a rate of 10 it climbs from -1 to 0.1, about 1.1
    /// s.
    /// </summary>
    private float actualTimeHoldingPlus;
    private float actualTimeHoldingMinus;
    public GameObject ataque;
    public GameObject ataquePopUp;
    public Text AttackFromCountry;
    public Text AttackFromCountryTroops;
    public Image[] AttackFromCountryColorImgs;
    public GameObject AttackFromCountryGO;
    /// <summary>
    /// Text placed on the conquered-country banner by ShowConquistedCountryBanner.
    /// </summary>
    public string ToContinent;
    public Text AttackToCountry;
    public Text AttackToCountryTroops;
    public Image AttackToCountryRing;
    public Image[] AttackToCountryColorImgs;
    public GameObject AttackToCountryGO;
    public GameObject reagrupe;
    public GameObject reagrupePopUp;
    public Text RegroupPopUpContinentText;
    public Text RegroupAvailableUnits;
    public Button RegroupPlus;
    public Button RegroupMinus;
    public Image[] RegroupConectors;
    public GameObject RegroupOk;
    public Text RegroupFromCountry;
    public Text RegroupFromCountryTroops;
    public Image[] RegroupFromCountryColorImgs;
    public GameObject RegroupFromCountryGO;
    public Text RegroupToCountry;
    public Text RegroupToCountryTroops;
    public Image RegroupToCountryRing;
    public Image[] RegroupToCountryColorImgs;
    public GameObject RegroupToCountryGO;
    /// <summary>
    /// Counts down in Update. At zero SendPing runs and the value resets to 3, so pings go out
    /// roughly every three seconds.
    /// </summary>
    private float pingTimer = 3;
    public GameObject conquistedCountryBanner;
    public GameObject imageConquistedCountryBanner;
    public Image colorCircleConquistedBanner;
    public Text textConquistedCountryBanner;
    /// <summary>
    /// Full banner width, read before the banner is collapsed to zero so WidenEffect can grow it
    /// back to this size.
    /// </summary>
    private float widthBanner;
    public Text attackButtonText;
    public Button attackButton;
    public Button cancelButton;

    // Aux variables
    public PlayersBanner playersBanner;
    /// <summary>
    /// Tinted with the active player's color in UpdatePlayersTurnLabel. The conquered banner copies
    /// its first element's color, so the array must not be empty.
    /// </summary>
    public Image[] currentPlayerAddTroopImages;
    public Text currentPlayerSelectedNationTroopsToAdd;
    public Button cardsButton;
    public GameObject CardExchangeButton;
    public GameObject SecretObjectiveBanner;
    public GameObject SecretObjectivePanel;
    public Image objectiveIcon;
    public Text objectiveDescription;
    public Button secretObjectiveButton;
    public Text commonObjectiveText;
    public Sprite baloon;
    public Sprite cannon;
    public Sprite ship;
    public Text timerText;
    public Image timerImg;

    public GameObject timerObj;
    public GameObject timerOfflineObj;
    public GameObject ExitPanel;

    public GameObject ExitSavePanel;
    // End of aux variables

    public CardsViewController cardsViewController;
    public GameOverViewController gameOverViewController;
    public DiceDeckViewController diceDeckViewController;
    public Toggle showDiceToggle;
    public Toggle showNewGUIToggle;
    public Toggle dontShowNewGUIPopUpToggle;
    public TurnChange turnChange;
    public GameObject SlideBannerPlayerChangeObj;
    public GameObject explosion;
    public GameObject NewGUIPopUp;
    public GameObject reconnectPanel;
    public Text reconnectLabel;

    public NewPlayersTurnOrder newPlayersTurnOrder;
    public InGameMiniBanner miniBanner;

    #endregion

    #region Properties
    public bool OnlineGame   
    {
        get { return online; }
        set { online = value; }
    }

    /// <summary>
    /// Looked up with FindObjectOfType on every access rather than cached, so it yields null when
    /// no GameViewController is in the scene.
    /// </summary>
    public static GameViewController Instance
    {
        get { return FindObjectOfType(typeof(GameViewController)) as GameViewController; }
    }

    public Game Game
    {
        get { return game; }
    }

    public Dictionary<string, List<string>> Messages
    {
        get { return messages; }
    }

    public string MatchId
    {
        get { return matchId; }
    }

    #endregion
    #region Private Methods

    /// <summary>
    /// The Game component found on the GameObject named "Game" in Start. It holds players, map,
    /// cards and round state.
    /// </summary>
    public Game game;
    /// <summary>
    /// Pending message strings per player, keyed by playerId. Every init path adds one list per
    /// player, and a repeated id would throw on Dictionary.Add. A non-empty list for the local
    /// active player makes UpdatePlayerTool choose MESSAGE_TOOL over the phase tools.
    /// </summary>
    private Dictionary<string, List<String>> messages;
    /// <summary>
    /// The currently enabled tool. ActivatePlayerTool swaps it, disabling the previous one first.
    /// </summary>
    public LocalPlayerTool playerTool;
    /// <summary>
    /// Seconds left in the online turn. Each TimerTick from the server overwrites it, and Update
    /// counts it down between ticks.
    /// </summary>
    private float onlineTurnTimer;
    private bool onlineTimerRunning;
    private bool receivingMessages;
    /// <summary>
    /// Shown on the reconnect panel. SendPing resets it to 0 when it starts a new reconnect
    /// sequence, and each Reconnect call increments it.
    /// </summary>
    private int reconnectAttempts;
    /// <summary>
    /// Seconds before Update retries Reconnect while the socket stays closed. Each Reconnect sets
    /// it to 5.
    /// </summary>
    private float reconnectAgainDelay;

    private string matchId;
    /// <summary>
    /// Raised for each ping sent and cleared by a Pong or by a Resynch reply. Once it exceeds 3,
    /// SendPing starts reconnecting.
    /// </summary>
    private int unansweredPings;
    /// <summary>
    /// Selects the handler for incoming commands. Reconnect sets RECONNECTING, Resynch sets
    /// SYNCHING, and a Resynch reply while synching sets CONNECTED.
    /// </summary>
    private ConnectionState connectionState;
    /// <summary>
    /// Set just before LeaveMatch sends its JoinRoom request. The following JoinRoomSuccess then
    /// loads a menu scene instead of being ignored.
    /// </summary>
    private bool leavingMatch;

    private void PreloadInterstitial()
    {
        
    }

    // Use this for initialization
    void Start()
    {
        // A native in-game ad is preloaded only when ads are in use and the "fnaInGame" preference
        // key exists. EndPhase passes the same key check to ShowPublicity.
        if(PublicityController.Instance.UseAds() && PlayerPrefs.HasKey("fnaInGame"))
        NativeAdManager.instance.Preload(PlacementsEnum.IN_GAME, "In-Game Ad", true, false);

        // Mathf.Approximately matches a 4:3 camera aspect. On such screens the status button is
        // moved to the alternative anchor.
        if (Mathf.Approximately(Camera.main.aspect, 1.3333334f))
        {
            StatusButton.transform.position = iPadStatusButtonPosition.position;
        }
        // Both hold flags start released, with -1 timers matching the reset in OnPointerOnPlus and
        // OnPointerOnMinus.
        holdingMinus = false;
        holdingPlus = false;
        actualTimeHoldingMinus = -1;
        actualTimeHoldingPlus = -1;
        // Data.Instance carries what the previous scene chose: the settings hashtable, the online
        // flag and whether a saved match is being resumed.
        Hashtable gameSettings = Data.Instance.ht;
        online = Data.Instance.online;
        bool savedGame = Data.Instance.savedGame;

        // Initialize game
        var gameGO = GameObject.Find("Game");
        // Subscribed once here and removed again in OnDestroy. Offline it erases the save file
        // when the match ends.
        game = gameGO.GetComponent<Game>();
        game.OnGameDidFinishEvent += HandleGameOnGameDidFinishEvent;

        // Initialize game messages
        messages = new Dictionary<string, List<string>>(6);

        // A missing "showDice" key writes the default 1 and leaves the toggle as authored. A
        // stored 0 turns the toggle off, and any other stored value leaves it untouched.
        if(PlayerPrefs.HasKey("showDice")){
            if(PlayerPrefs.GetInt("showDice") == 0){
                showDiceToggle.isOn = false;
            }
        }else{
            PlayerPrefs.SetInt("showDice", 1);
        }

        // Online matches take all state from the server settings. Offline matches either restore a
        // saved match or build a new one, and only they show the offline timer object.
        if (online)
        {
            matchId = Data.Instance.matchId;
            InitOnline(gameSettings);
        }
        else
        {
            timerOfflineObj.SetActive(true);
            if (savedGame)
            {
                InitSaveGame(gameSettings);
            }
            else
            {
                InitOffline(gameSettings);
            }
        }

        // Analytics fields. Offline with two humans the label is "2_Players" and the value 0; with
        // one human it is "1_Player". Online the label is the match id and the value is the player
        // count.
        string strCategory = online == false? "Partidas_Offline" : "Partidas_Online";
        string strAction = (game.GameType == GameType.OBJECTIVE_GAME_TYPE)?"Comienzo_Objetivos_secretos":"Comienzo_Dominacion_mundial";
        string strLabel = online == false? game.humanPlayersOnGame.ToString()+"_Player"+(game.humanPlayersOnGame == 1?"":"s"):matchId;
        int intValue = online == false? 0 : game.Players.Count;

        // One level-started event is sent per match. The level name depends on online mode and on
        // whether the game type is STRATEGIC.
        if(online)	{
            Analytics.LevelStarted( new AnalyticsBuilder()
                .Add(DataType.LevelName, (game.GameType == GameType.STRATEGIC_GAME_TYPE? "Online Dominacion Mundial" : "Online Por Objetivos"))
                .Add(DataType.Category, strCategory)
                .Add(DataType.Action, strAction)
                .Add(DataType.Label, strLabel)
                .Add(DataType.Value, intValue ) );
        }	else {
            Analytics.LevelStarted( new AnalyticsBuilder()
                .Add(DataType.LevelName, (game.GameType == GameType.STRATEGIC_GAME_TYPE? "Offline Dominacion Mundial" : "Offline Por Objetivos"))
                .Add(DataType.Category, strCategory)
                .Add(DataType.Action, strAction)
                .Add(DataType.Label, strLabel)
                .Add(DataType.Value, intValue ) );
        }
    }

    /// <summary>
    /// Rebuilds a resumed offline match. Game.UpdateState restores players and board, then each
    /// player is re-linked to the game, given a message list and hooked to the four handlers.
    /// Unlike InitOffline there is no shuffle, dealing or StartGame: the match continues from the
    /// restored turn, so the method ends by refreshing the tool, the turn label and the status for
    /// the active player.
    /// </summary>
    private void InitSaveGame(Hashtable gameSettings)
    {
        game.UpdateState(gameSettings);
        
        foreach (var player in game.Players)
        {
            player.game = game;
            messages.Add(player.playerId, new List<string>());
            player.OnPlayerDidStartTurnEvent += HandlePlayerOnPlayerDidStartTurnEvent;
            player.OnActionDidExecuteEvent += HandlePlayerOnActionDidExecuteEvent;
            player.OnPlayerDidEndTurnEvent += HandlePlayerOnPlayerDidEndTurnEvent;
            player.OnPlayerDidLoseEvent += HandlePlayerOnPlayerDidLoseEvent;
            
            // CPU controllers stay enabled here, while InitOnline disables them until the server
            // assigns bots.
            var cpuCont = player.GetComponent<CPUPlayerController>();
            if (cpuCont != null)
            {
                cpuCont.gameViewController = this;
            }
        }

        playersBanner.Init(game.Players);
        newPlayersTurnOrder.Init(game.Players);

        // Both turn-order displays learn when a round ends. Every init path hooks the same two
        // handlers.
        game.OnRoundFinish += newPlayersTurnOrder.setLastInRound;
        game.OnRoundFinish += playersBanner.setLastInRound;
        
        miniBanner.Init(game.Players);

        UpdatePlayerTool();
        UpdatePlayersTurnLabel();
        UpdateStatusLabel(game.GetActivePlayer());
    }

    /// <summary>
    /// Builds a new offline match from parallel ArrayLists indexed by seat. PlayerTypes decides how
    /// many seats exist, and PlayerNames and PlayerColors must have an entry for every seat read. A
    /// NONE seat creates nothing but still advances the index, so ids keep seat numbers: types
    /// [HUMAN, NONE, CPU] give ids "0" and "2", with names and colors read from indices 0 and 2.
    /// </summary>
    private void InitOffline(Hashtable gameSettings)
    {
        // Get player infos
        var playerTypeValues = (ArrayList) gameSettings["PlayerTypes"];
        var playerNames = (ArrayList) gameSettings["PlayerNames"];
        var playerColors = (ArrayList) gameSettings["PlayerColors"];

        var playerList = new List<Player>();

        // Create players
        var i = 0;
        // Each entry is unboxed to int and cast to PlayerType, so the list must hold boxed ints.
        foreach (int playerTypeInt in playerTypeValues)
        {
            var playerType = (PlayerType) playerTypeInt;

            if (playerType != PlayerType.NONE_PLAYER_TYPE)
            {
                // Player
                var playerGO = new GameObject("Player " + i);
                var player = playerGO.AddComponent<Player>();

                // Among non-CPU seats, only HUMAN raises humanPlayersOnGame. Other non-NONE types
                // are created but not counted.
                if (playerType != PlayerType.CPU_PLAYER_TYPE)
                {
                    if (playerType == PlayerType.HUMAN_PLAYER_TYPE)
                    {
                        game.humanPlayersOnGame++;
                    }
                }
                else
                {
                    // CPU seats get a HardCPUPlayerController linked to their player, the game and
                    // this controller.
                    var cpucont = playerGO.AddComponent<HardCPUPlayerController>();
                    cpucont.Player = player;
                    cpucont.game = game;
                    cpucont.gameViewController = this;

                    // Aggressiveness depends on the seat index, not the turn order. Seat 1 gives
                    // 0.85 and seat 4 gives 1.2, while seats past 5 keep the default 1.
                    var agressiveness = 1f;

                    switch (i)
                    {
                        case 0:
                            agressiveness = 1f;
                            break;
                        case 1:
                            agressiveness = 0.85f;
                            break;
                        case 2:
                            agressiveness = 1.10f;
                            break;
                        case 3:
                            agressiveness = 0.90f;
                            break;
                        case 4:
                            agressiveness = 1.2f;
                            break;
                        case 5:
                            agressiveness = 0.8f;
                            break;
                    }
                    player.Agressiveness = agressiveness;
                }

                player.playerType = playerType;
                player.playerName = playerNames[i] as string;
                player.game = game;
                playerList.Add(player);

                // The color entry is unboxed to int, so a boxed value of another numeric type
                // throws InvalidCastException.
                player.colorId = (int) playerColors[i];
                player.playerId = i.ToString();

                // Message lists and event hooks are made only for created players. NONE seats get
                // neither.
                messages.Add(player.playerId, new List<string>());
                player.OnPlayerDidStartTurnEvent += HandlePlayerOnPlayerDidStartTurnEvent;
                player.OnActionDidExecuteEvent += HandlePlayerOnActionDidExecuteEvent;
                player.OnPlayerDidEndTurnEvent += HandlePlayerOnPlayerDidEndTurnEvent;
                player.OnPlayerDidLoseEvent += HandlePlayerOnPlayerDidLoseEvent;
            }

            i++;
        }

        game.GameType = (GameType) gameSettings["GameType"];
        game.TurnType = (TurnType) gameSettings["TurnType"];
        game.RotationType = (RotationType) gameSettings["RotationType"];

        // Going through ToString lets the setting be either a bool or a "True"/"False" string.
        game.isAttackTurn = bool.Parse(gameSettings["IsAttackTurn"].ToString());

        game.InitialTroopCountPerNation = 1;

        // Shuffle players
        var newList = new List<Player>();

        while (playerList.Count > 0)
        {
            var index = Mathf.Abs(Arc4RandomNumberGenerator.CryptographicallyRandomNumber()) % playerList.Count;

            var player = playerList[index];
            newList.Add(player);

            playerList.Remove(player);
        }

        // The shuffled list becomes the turn order used by everything below.
        game.Players = newList;

        // Runs after the shuffle, so objectives are picked in turn order. ObjectiveManager is
        // sized to the player count before any pick, and the flag decides whether destruction
        // objectives can be drawn.
        if (game.GameType == GameType.OBJECTIVE_GAME_TYPE)
        {
            bool includeDestructionObjs = bool.Parse(gameSettings["IncludeDestructionObjetives"].ToString());
            ObjectiveManager.Instance.Init(game.Players.Count);

            foreach (Player p in game.Players)
            {
                p.objectiveId = ObjectiveManager.Instance.PickObjective(p, includeDestructionObjs);
            }
            SecretObjectiveBanner.SetActive(true);
        }

        // Nations and cards are dealt and the banners built in the shuffled order. StartGame comes
        // last, after all event hooks and round-finish handlers are attached.
        game.GiveOutNationsToPlayers();
        game.CreateCards();
        playersBanner.Init(game.Players);
        newPlayersTurnOrder.Init(game.Players);

        game.OnRoundFinish += newPlayersTurnOrder.setLastInRound;
        game.OnRoundFinish += playersBanner.setLastInRound;

        miniBanner.Init(game.Players);

        game.StartGame();
    }

    /// <summary>
    /// Online start. The server-sent settings already hold the players and board, so no dealing
    /// happens here. CPU controllers are disabled until a HandleBot command names this client as a
    /// bot's controller. The objective panel opens at once, and the tool, the turn label and the UI
    /// are refreshed for whoever is active.
    /// </summary>
    private void InitOnline(Hashtable gameSettings)
    {
        Debug.Log("initOnline " + gameSettings.toJson());
        game.UpdateState(gameSettings);
        receivingMessages = true; 
        timerObj.SetActive(true);

        foreach (Player p in game.Players)
        {
            p.game = game;
            messages.Add(p.playerId, new List<string>());
            p.OnPlayerDidStartTurnEvent += HandlePlayerOnPlayerDidStartTurnEvent;
            p.OnActionDidExecuteEvent += HandlePlayerOnActionDidExecuteEvent;
            p.OnPlayerDidEndTurnEvent += HandlePlayerOnPlayerDidEndTurnEvent;
            p.OnPlayerDidLoseEvent += HandlePlayerOnPlayerDidLoseEvent;

            var cpuCont = p.GetComponent<CPUPlayerController>();
            if (cpuCont != null)
            {
                cpuCont.gameViewController = this;
                cpuCont.enabled = false;
            }
        }

        playersBanner.Init (game.Players);
        newPlayersTurnOrder.Init (game.Players);

        game.OnRoundFinish += newPlayersTurnOrder.setLastInRound;
        game.OnRoundFinish += playersBanner.setLastInRound;

        miniBanner.Init(game.Players);

        // Goes through the Instance lookup rather than calling the method directly, so it needs
        // this controller to be findable in the scene.
        Instance.ShowObjective();

        UpdatePlayerTool();
        UpdatePlayersTurnLabel();
        UpdateUserInterface();
    }

    /// <summary>
    /// Per-frame work. Online it polls messages, sends pings, runs the turn timer and retries
    /// reconnection. In every mode it handles the back key and the auto-repeat of held plus and
    /// minus buttons.
    /// </summary>
    void Update()
    {
        if (online)
        {
            // At most one message is handled per frame, so a backlog drains at the frame rate.
            var message = Online.GetMessage();
            if (message != null) 
            {
                OnWebsocketMessageReceived(message);
            }

            pingTimer -= Time.deltaTime;
            if(pingTimer <= 0)
            {
                SendPing();
                pingTimer = 3;
            }

            // The countdown runs only after a TimerTick has started it and while the match is
            // unfinished. Past zero it is clamped, and until a new tick arrives the next frame
            // drops below zero again, so the highlight removal repeats each frame.
            if (onlineTimerRunning && !Game.Finished )
            {
                onlineTurnTimer -= Time.deltaTime;
                if (onlineTurnTimer < 0)
                {
                    onlineTurnTimer = 0;
                    RemoveHighlightReinforcementContinentNation();
                }

                // Shown as minutes and seconds: 75.4 s rounds to 75 and reads "1:15". The ring
                // fill measures against one minute, so 30 s gives 0.5.
                var totalSecs = (int) Mathf.Round(onlineTurnTimer);
                timerText.text = string.Format("{0}:{1:00}", (totalSecs/60), (totalSecs%60));
                timerImg.fillAmount = totalSecs/60f;
            }

            // While reconnecting with a socket that is not open, the delay counts down and
            // Reconnect runs again. Each call resets the delay to 5 s, so attempts repeat about
            // every five seconds.
            if (connectionState == ConnectionState.RECONNECTING && Online.Instance.websocket != null)
            {
                if (!Online.Instance.websocket.IsOpen)
                {
                    reconnectAgainDelay -= Time.deltaTime;
                    if (reconnectAgainDelay <= 0)
                    {
                        Reconnect();
                    }
                }
            }
        }

        // Escape, which Unity also reports for the Android back button, is handed to the in-game
        // menu.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            igmvc.BackButtonPressed();
        }

        // Each interval adds one troop, and the timer restarts at 0 rather than -1, so only the
        // first repeat after a press carries the extra second.
        if (holdingPlus)
        {
            actualTimeHoldingPlus += Time.deltaTime;
            if (1f/troopsAddedPerSecond <= actualTimeHoldingPlus)
            {
                AddTroop();
                actualTimeHoldingPlus = 0;
            }
        }

        if (holdingMinus)
        {
            actualTimeHoldingMinus += Time.deltaTime;
            if (1f/troopsSubtractedPerSecond <= actualTimeHoldingMinus)
            {
                SubtractTroop();
                actualTimeHoldingMinus = 0;
            }
        }
    }

    /// <summary>
    /// Toggles the country-name overlay and plays the menu sound in both directions.
    /// </summary>
    public void ShowCountryNames()
    {
        AudioManager.instance.PlaySfx("snd_MapMenu");

        if (countryNames.activeSelf)
        {
            HideCountryNames();
        }
        else
        {
            countryNames.SetActive(true);
        }
    }

    public void HideCountryNames()
    {
        countryNames.SetActive(false);
    }

    /// <summary>
    /// Chooses whose secret objective to show. Online, or offline with a single human, it is the
    /// local player; if several match, the last one wins. In hot-seat games it is the active
    /// player. Non-objective games show the localized global-domination text with the cannon icon
    /// and hide the common objective text. A card type outside the three cases keeps the previous
    /// icon.
    /// </summary>
    public void ShowObjective()
    {
        AudioManager.instance.PlaySfx("snd_MapMenu");

        if (game.GameType == GameType.OBJECTIVE_GAME_TYPE)
        {
            Player player = null;
            if (online || (!online && game.humanPlayersOnGame == 1))
            {
                foreach (var p in game.Players)
                {
                    if (IsPlayerLocal(p))
                    {
                        player = p;
                    }
                }

            }
            else 
            {
                player = game.GetActivePlayer();
            }

            objectiveDescription.text = ObjectiveManager.getDescription(player.objectiveId);
            
            switch ( ObjectiveManager.getType(player.objectiveId) )
            {
                case CardType.BALOON:
                    objectiveIcon.sprite = baloon;
                    break;
                case CardType.CANNON:
                    objectiveIcon.sprite = cannon;
                    break;
                case CardType.SHIP:
                    objectiveIcon.sprite = ship;
                    break;
            }
            
        }
        else
        {
            objectiveDescription.text = Localization.Instance.Localize("GlobalDom");
            objectiveIcon.sprite = cannon;
            commonObjectiveText.gameObject.SetActive(false);
        }

        SecretObjectivePanel.SetActive(true);
    }

    /// <summary>
    /// Stores the toggle as 1 or 0 under "showDice", the key Start reads back.
    /// </summary>
    public void ChangeDiceAnimation(){
        if(showDiceToggle.isOn){
            PlayerPrefs.SetInt("showDice", 1);
        }else{
            PlayerPrefs.SetInt("showDice", 0);
        }
    }

    /// <summary>
    /// "showOldGUI" stores the inverse of the toggle, and GUIController switches layouts to match.
    /// </summary>
    public void ChangeNewGui(){
        if(showNewGUIToggle.isOn){
            PlayerPrefs.SetInt("showOldGUI", 0);
            GUIController.Instance.SwitchOldToNew();
        }else{
            PlayerPrefs.SetInt("showOldGUI", 1);
            GUIController.Instance.SwitchNewToOld();
        }
    }

    /// <summary>
    /// Stores the toggle as 1 or 0 under "dontShowNewGUIPopUp".
    /// </summary>
    public void DontShowAgainGUIPopUp()
    {
        PlayerPrefs.SetInt("dontShowNewGUIPopUp", dontShowNewGUIPopUpToggle.isOn?1:0);
    }

    /// <summary>
    /// Forwards to the enabled tool, so the result depends on which tool ActivatePlayerTool last
    /// set.
    /// </summary>
    public void doAction()
    {
        AudioManager.instance.PlaySfx("snd_button");
        playerTool.doAction();
    }

    public void Ok()
    {
        AudioManager.instance.PlaySfx("snd_button");
        playerTool.Ok();
    }

    /// <summary>
    /// The step sound always plays, but a troop is removed only when the matching minus button is
    /// interactable and its panel is active: placement (incorporacion) or regroup (reagrupe). The
    /// hold auto-repeat calls this too, so making the button non-interactable also stops repeating.
    /// </summary>
    public void SubtractTroop()
    {
        AudioManager.instance.ForcePlaySfx("snd_footstep");
        if ((Minus.interactable && incorporacion.activeInHierarchy) || (RegroupMinus.interactable && reagrupe.activeInHierarchy))
        {
            playerTool.SubtractTroop();
        }
    }

    /// <summary>
    /// Same gate as SubtractTroop, using the plus buttons of the placement and regroup panels.
    /// </summary>
    public void AddTroop()
    {
        AudioManager.instance.ForcePlaySfx("snd_footstep");
        if ((Plus.interactable && incorporacion.activeInHierarchy) || (RegroupPlus.interactable && reagrupe.activeInHierarchy))
        {
            playerTool.AddTroop();    
        }
    }

    /// <summary>
    /// Pointer down passes true and up passes false. Releasing resets the timer to -1, which sets
    /// the delay before the next hold's first repeat.
    /// </summary>
    public void OnPointerOnPlus(bool holding)
    {
        if (!holding)
        {
            actualTimeHoldingPlus = -1;
        }
        holdingPlus = holding;
    }
    public void OnPointerOnMinus(bool holding)
    {
        if (!holding)
        {
            actualTimeHoldingMinus = -1;
        }
        holdingMinus = holding;
    }

    /// <summary>
    /// Detaches the four player handlers and the game-finished handler so events from objects that
    /// outlive the scene do not reach this destroyed controller.
    /// </summary>
    private void OnDestroy()
    {
        receivingMessages = false;

        foreach (Player player in game.Players)
        {
            player.OnPlayerDidStartTurnEvent -= HandlePlayerOnPlayerDidStartTurnEvent;
            player.OnActionDidExecuteEvent -= HandlePlayerOnActionDidExecuteEvent;
            player.OnPlayerDidEndTurnEvent -= HandlePlayerOnPlayerDidEndTurnEvent;
            player.OnPlayerDidLoseEvent -= HandlePlayerOnPlayerDidLoseEvent;
        }

        game.OnGameDidFinishEvent -= HandleGameOnGameDidFinishEvent;
    }

    /// <summary>
    /// When this loss ends the match, end-of-turn achievements are checked for local players and
    /// the status button and the attack and regroup panels are shut. Offline the game-over alert
    /// shows at once; online it waits for the server's GameOver command, which calls
    /// DisplayGameOverAlert itself. Otherwise only the loser popup and the banner change.
    /// </summary>
    private void HandlePlayerOnPlayerDidLoseEvent(Player player)
    {
        if ( game.Finished )
        {
            foreach (Player p in game.Players)
            {
                if ( IsPlayerLocal(p) )
                {
                    p.CheckEndTurnAchievements();
                }
            }

            StatusButton.enabled = false;
            ataque.SetActive(false);
            reagrupe.SetActive(false);
            if ( !online )
            {
                DisplayGameOverAlert(game.winner);
            }
        }
        else
        {
            DisplayPlayerLost(player);
            playersBanner.setPlayerLost(player);
        }
    }

    /// <summary>
    /// Human and remote losers get different wording. Which one applies follows IsPlayerLocal, so
    /// in hot-seat games every non-CPU loser gets the human popup.
    /// </summary>
    private void DisplayPlayerLost(Player loser)
    {
        if (IsPlayerLocal(loser))
        {
            DisplayHumanPlayerLostPopup(loser);
        }
        else
        {
            DisplayRemotePlayerLostPopup(loser);
        }
    }

    /// <summary>
    /// One explosion is spawned. The loop moves it to each child of the nation in turn, so it ends
    /// at the last child's position, and a nation with no children leaves it where Instantiate
    /// placed it.
    /// </summary>
    public void createExplosionForNation(Nation n)
    {
        var explosion_GO = Instantiate(explosion);
        foreach (Transform t in n.gameObject.transform)
        {
            explosion_GO.transform.position = t.position;
        }
    }

    /// <summary>
    /// Disconnection uses the "ExpelledFailConnection" text and passes LeaveMatch as the callback
    /// so the player leaves when the alert closes. Every other reason shows "DefeatedArmies" with
    /// no callback. The loser's hex color and name fill the format placeholders.
    /// </summary>
    private void DisplayHumanPlayerLostPopup(Player loser)
    {
        if (loser.LostReason == LostReason.LOST_REASON_KILLED || loser.LostReason == LostReason.NO_REASON)
        {
            AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("DefeatedArmies"), ColorManager.getHexColor(loser.colorId), loser.playerName),
                    null, 2);
        }
        else if (loser.LostReason == LostReason.LOST_REASON_DISCONNECT)
        {
            AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("ExpelledFailConnection"), ColorManager.getHexColor(loser.colorId), loser.playerName),
                    LeaveMatch, 2);
        }
        else
        {
            AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("DefeatedArmies"), ColorManager.getHexColor(loser.colorId), loser.playerName),
                    null, 2);
        }
    }

    /// <summary>
    /// Disconnection or NO_REASON reads as the general having left. Killed and any other reason
    /// read as armies defeated. None of these alerts has a callback.
    /// </summary>
    private void DisplayRemotePlayerLostPopup(Player loser)
    {
        if (loser.LostReason == LostReason.LOST_REASON_DISCONNECT || loser.LostReason == LostReason.NO_REASON)
        {
            AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralLeft"), ColorManager.getHexColor(loser.colorId), loser.playerName),
                    null, 2);
        }
        else if(loser.LostReason == LostReason.LOST_REASON_KILLED)
        {
            AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralArmiesDefeated"), ColorManager.getHexColor(loser.colorId), loser.playerName),
                    null, 2);
        }
        else
        {
            AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralArmiesDefeated"), ColorManager.getHexColor(loser.colorId), loser.playerName),
                null, 2);
        }
    }

    /// <summary>
    /// Offline the game clock is frozen first. The stats panel opens only for a finished match with
    /// a winner, and closing it leads to HandleGameOverDidClose.
    /// </summary>
    public void ShowGameOverStats()
    {
        if (!online)
        {
            Time.timeScale = 0;
        }
        if (game.Finished && game.winner != null)
        {
            gameOverViewController.Init();
            gameOverViewController.Show(HandleGameOverDidClose);
        }
    }

    /// <summary>
    /// Without a winner, closing only unfreezes the offline clock. With one, time resumes and the
    /// player leaves the online room or returns to the Menu scene offline.
    /// </summary>
    private void HandleGameOverDidClose()
    {
        if (game.winner == null)
        {
            if (!online)
            {
                Time.timeScale = 1;
            }
        }
        else
        {
            Time.timeScale = 1;
            if (online)
            {
                LeaveMatch();
            }
            else
            {
                SceneManager.LoadScene("Menu");
            }
        }
    }

    /// <summary>
    /// A local winner gets achievements 0, 1 when online, and 29 when all six seats were in play
    /// and the winner owns every map nation, then a win message chosen by how the last loser lost.
    /// A non-local winner gives the local side a loss message chosen the same way, with a dedicated
    /// text when the loss came from another player's objective. Every alert callback is
    /// ShowGameOverStats, so the stats panel follows the message.
    /// </summary>
    private void DisplayGameOverAlert(Player winner)
    {   
        if (IsPlayerLocal(winner))
        {
            var achievementManager = AchievementManager.Instance;
            achievementManager.setAchievement(0,winner);

            if (online)
                achievementManager.setAchievement(1,winner);

            if (game.Players.Count == 6 && winner.NationsOwned.Count == game.map.nations.Length)
                achievementManager.setAchievement(29,winner);

            AudioManager.instance.PlaySfx("snd_gana");
            var loser = game.lastPlayerThatLost;
            
            switch ( game.lastPlayerThatLost.LostReason )
            {
                case LostReason.LOST_REASON_KILLED:
                case LostReason.NO_REASON:
                    AlertViewController.Instance.Show(Localization.Instance.Localize("EnemiesDefeated"), ShowGameOverStats, 1);
                    break;

                case LostReason.LOST_REASON_DISCONNECT:
                    if (loser.LostReason == LostReason.LOST_REASON_DISCONNECT)
                    {
                        AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralLeftYouWon"),
                            ColorManager.getHexColor(loser.colorId), loser.playerName), ShowGameOverStats,
                            1);
                    }
                    else
                    {
                        AlertViewController.Instance.Show(Localization.Instance.Localize("EnemiesDefeated"), ShowGameOverStats, 1);
                    }
                    break;

                default:
                    AlertViewController.Instance.Show(Localization.Instance.Localize("EnemiesDefeated"), ShowGameOverStats, 1);
                    break;
            }
        }
        else
        {
            AudioManager.instance.PlaySfx("snd_pierde");
            var loser = game.lastPlayerThatLost;

            switch ( loser.LostReason )
            {

                case LostReason.LOST_REASON_KILLED:
                case LostReason.NO_REASON:
                    AlertViewController.Instance.Show( String.Format( Localization.Instance.Localize("YouLostGeneralWon"), 
                        ColorManager.getHexColor(loser.colorId), loser.playerName,
                        ColorManager.getHexColor(winner.colorId), winner.playerName),
                        ShowGameOverStats, 2);
                    
                    break;

                case LostReason.LOST_REASON_DISCONNECT:
                    AlertViewController.Instance.Show( String.Format( Localization.Instance.Localize("ExpelledForInactivity"), 
                        ColorManager.getHexColor(loser.colorId), loser.playerName,
                        ColorManager.getHexColor(winner.colorId), winner.playerName),
                        ShowGameOverStats, 2);

                    break;

                case LostReason.LOST_REASON_OTHER_PLAYER_OBJECTIVE_ACHIEVED:
                    AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("GeneralSecretWon"), ColorManager.getHexColor(winner.colorId), winner.playerName),
                        ShowGameOverStats, 2);
                    break;

                default:
                    AlertViewController.Instance.Show( String.Format( Localization.Instance.Localize("YouLostGeneralWon"), 
                        ColorManager.getHexColor(loser.colorId), loser.playerName,
                        ColorManager.getHexColor(winner.colorId), winner.playerName),
                        ShowGameOverStats, 2);
                    break;
            }
        }
    }

    /// <summary>
    /// Offline, a finished match removes its save file so it cannot be resumed from the menu.
    /// </summary>
    private void HandleGameOnGameDidFinishEvent(Game game)
    {
        if (!online)
        {
            EraseSaveFile();
        }
    }

    private void SetGameResutCallback(IList<com.shephertz.app42.paas.sdk.csharp.storage.Storage.JSONDocument> data, string message) 
    {
        Debug.Log( message );
    }

    /// <summary>
    /// Any player's end of turn refreshes the active tool and status for whoever is now active.
    /// </summary>
    private void HandlePlayerOnPlayerDidEndTurnEvent(Player player)
    {
        UpdateUserInterface();
    }

    /// <summary>
    /// Online, only the player whose id equals Online.userId is local. Offline, every non-CPU
    /// player counts as local, so in hot-seat games several players are local at once and the
    /// active one receives the tools.
    /// </summary>
    public bool IsPlayerLocal(Player player)
    {
        if (online)
        {
            return player.playerId == Online.userId;
        }
        
        //OFFLINE GAME
        if (player.playerType == PlayerType.CPU_PLAYER_TYPE)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Ping and Pong traffic is kept out of the log by a substring check on the raw text. The JSON
    /// is parsed into a Hashtable that must contain a "Command" entry, then dispatched on the
    /// connection state. Messages arriving in any other state are dropped.
    /// </summary>
    void OnWebsocketMessageReceived(string message)
    {
        if (!(message.Contains("Pong") || message.Contains("Ping"))) Debug.Log(">>>>>> " + message);
        var ht = message.hashtableFromJson();
        string command = ht["Command"].ToString();

        if (connectionState == ConnectionState.CONNECTED)
        {
            HandleMessageInConnectedState(command, ht);
        }
        else if (connectionState == ConnectionState.RECONNECTING)
        {
            HandleMessageInReconnectingState(command, ht);
        }
        else if (connectionState == ConnectionState.SYNCHING)
        {
            HandleMessageInSynchingState(command, ht);
        }
    }

    /// <summary>
    /// Full command set for a live connection: ping replies, remote actions, turn timer ticks, room
    /// changes, forced resyncs, game over, player quits and bot assignment.
    /// </summary>
    private void HandleMessageInConnectedState(string command, Hashtable ht)
    {
        if (command.Equals("Ping"))
        {
            var reply = new Hashtable();
            reply.Add("Command", "Pong");
            reply.Add("RoomId", matchId);
            Online.Send(reply);
        }
        else if (command.Equals("Pong"))
        {
            unansweredPings = 0;
        }
        else if (command.Equals("GameMessage"))
        {
            HandleGameMessage(ht);
        }
        else if (command.Equals("TimerTick"))
        {
            // Each tick sets the remaining seconds and starts the local countdown in Update.
            onlineTurnTimer = float.Parse(ht["Seconds"].ToString());
            onlineTimerRunning = true;
        }
        else if (command.Equals("JoinRoomSuccess"))
        {
            // Only meaningful after LeaveMatch. The game-over screen's goToLobby flag picks the
            // online lobby or the main menu.
            if (leavingMatch)
            {
                if (gameOverViewController.goToLobby)
                {
                    Application.LoadLevel("OnlineOptions");
                }
                else
                {
                    Application.LoadLevel("Menu");
                }
            }
        }
        else if (command.Equals("Resynch"))
        {
            ApplyResynch((Hashtable) ht["Game"]);
        }
        else if (command.Equals("GameOver"))
        {
            // Points for each player are copied from the server's result array. The PlayerPrefs
            // copy is written only when Data.Instance.online is false.
            var pointArray = (ht["GameOverPoints"] as Hashtable)["PlayerPointsArray"] as ArrayList;
            foreach (Hashtable playerResult in pointArray)
            {
                var playerId = playerResult["playerId"].ToString();
                game.GetPlayerWithId(playerId).points = int.Parse(playerResult["pointsGained"].ToString());
                if(!Data.Instance.online){
                    PlayerPrefs.SetInt("Player" + playerId + "PointsOffline", game.GetPlayerWithId(playerId).points);
                }
            }

            // The match is marked finished before the winner and loser are set, so checks against
            // Finished already see the end while the alert is built. The loss reason arrives as an
            // int and is cast to LostReason.
            game.Finished = true; 

            game.winner = game.GetPlayerWithId(ht["Winner"].ToString());
            game.lastPlayerThatLost = game.GetPlayerWithId(ht["Loser"].ToString());
            game.lastPlayerThatLost.SetPlayerLost((LostReason) int.Parse(ht["LostReason"].ToString()), true);

            DisplayGameOverAlert(game.winner);

            foreach (Player p in game.Players)
            {
                if ( IsPlayerLocal(p) )
                {
                    p.CheckEndTurnAchievements();
                }
            }
        }
        else if (command.Equals("PlayerQuit"))
        {
            // A quitting player is treated as lost by disconnection and shown with the usual loss
            // popup.
            var playerId = ht["Player"].ToString();
            Player player = game.GetPlayerWithId(playerId);

            player.SetPlayerLost(LostReason.LOST_REASON_DISCONNECT, true);

            DisplayPlayerLost(player);
        }
        else if (command.Equals("HandleBot"))
        {
            // Bot assignment. On the client whose id equals ControllerId, only the CPU controller
            // of the named bot is enabled; every other CPU controller on this client is disabled,
            // and on other clients all of them are. The controlling client confirms with
            // HandleBotOk.
            var ownerId = ht["ControllerId"].ToString();
            var botId = ht["BotId"].ToString();

            foreach (var player in game.Players)
            {
                var cpuController = player.GetComponent<CPUPlayerController>();
                if (cpuController != null)
                {
                    if (Online.userId == ownerId && player.playerId == botId)
                    {
                        cpuController.enabled = true;
                    }
                    else
                    {
                        cpuController.enabled = false;
                    }
                }
            }

            if (Online.userId == ownerId)
            {
                var reply = new Hashtable();
                reply.Add("Command", "HandleBotOk");
                Online.Send(reply);
            }
        }
    }

    /// <summary>
    /// After a reconnect the server reports its current room. The same match id starts a full
    /// resync. A different room means the match is gone, so the panel closes and an alert leads out
    /// through LeaveMatch.
    /// </summary>
    void HandleMessageInReconnectingState(string command, Hashtable ht)
    {
        if (command.Equals("Connected"))
        {
            if (ht["RoomId"].ToString().Equals(matchId))
            {
                Resynch();
            }
            else
            {
                reconnectPanel.SetActive(false);
                AlertViewController.Instance.Show(Localization.Instance.Localize("GameAlreadyOver"), LeaveMatch, 0);
            }
        }
        else if (command.Equals("JoinRoomSuccess"))
        {
            if (leavingMatch)
            {
                Application.LoadLevel("OnlineOptions");
            }
        }
    }

    /// <summary>
    /// While waiting for state, only a Resynch reply is accepted and remote actions are dropped.
    /// Applying it restores CONNECTED, clears the ping counter and closes the reconnect panel.
    /// </summary>
    void HandleMessageInSynchingState(string command, Hashtable ht)
    {
        if (command.Equals("Resynch"))
        {
            connectionState = ConnectionState.CONNECTED;
            unansweredPings = 0;
            ApplyResynch((Hashtable)ht["Game"]);
            reconnectPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Turns a remote action into a local PlayerAction on the sender's queue. The incoming ActionId
    /// must equal ActionFactory.lastActionId; otherwise the message is discarded and a full resync
    /// is requested, so a local 41 against an incoming 42 triggers Resynch. Each action type reads
    /// its own fields. An unhandled type leaves newAction null and nothing is queued.
    /// </summary>
    private void HandleGameMessage(Hashtable ht)
    {
        var actionData = (Hashtable)ht["ActionData"];

        var lastGameActionId = int.Parse(actionData["ActionId"].ToString());

        if (ActionFactory.Instance.lastActionId != lastGameActionId)
        {
            Resynch();
            return;
        }

        var player = game.GetPlayerWithId(actionData["FromUserId"].ToString());
        // Enum.Parse accepts either the member name or its numeric string.
        var actionType = (PlayerActionType) Enum.Parse(typeof (PlayerActionType), actionData["ActionType"].ToString());
        PlayerAction newAction = null;

        if (actionType == PlayerActionType.PLACE_TROOP_ACTION)
        {
            var destinationNationToTroopCount = new Dictionary<Nation, int>();

            var nationIds = actionData["NationIds"] as ArrayList;
            var troops = actionData["Troops"] as ArrayList;

            // NationIds and Troops are parallel lists. The same nation twice would throw on
            // Dictionary.Add.
            for (var i = 0; i < nationIds.Count; i++)
            {
                destinationNationToTroopCount.Add(game.map.GetNationWithId(int.Parse(nationIds[i].ToString())),
                    int.Parse(troops[i].ToString()));
            }

            newAction = ActionFactory.Instance.CreatePlaceTroopAction(player, destinationNationToTroopCount);
        }
        else if (actionType == PlayerActionType.SET_PLAYER_PHASE_ACTION)
        {
            newAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, (PlayerPhase) int.Parse(actionData["Phase"].ToString()));
        }
        else if (actionType == PlayerActionType.END_TURN_ACTION)
        {
            newAction = ActionFactory.Instance.CreateEndTurnAction(player);
        }
        else if (actionType == PlayerActionType.ATTACK_ACTION)
        {
            // Attack outcomes are applied as sent, including the losses and dice rolled on the
            // sender's side, so every client replays the same result.
            var attackingNation = game.map.GetNationWithId(int.Parse(actionData["AttackingNationId"].ToString()));
            var defendingNation = game.map.GetNationWithId(int.Parse(actionData["DefendingNationId"].ToString()));

            var attackingLosses = int.Parse(actionData["AttackingLosses"].ToString());
            var defendingLosses = int.Parse(actionData["DefendingLosses"].ToString());

            var attackingDice = actionData["AttackingDice"] as ArrayList;
            var attackingDiceList = new List<int>();
            for (var i = 0; i < attackingDice.Count; i++)
            {
                attackingDiceList.Add(int.Parse(attackingDice[i].ToString()));
            }

            var defendingDice = actionData["DefendingDice"] as ArrayList;
            var defendingDiceList = new List<int>();
            for (var i = 0; i < defendingDice.Count; i++)
            {
                defendingDiceList.Add(int.Parse(defendingDice[i].ToString()));
            }

            newAction = ActionFactory.Instance.CreateAttackActionWithOutcome(player, attackingNation, defendingNation,
                attackingLosses, defendingLosses, attackingDiceList, defendingDiceList);
        }
        else if (actionType == PlayerActionType.MOVE_TROOPS_ACTION)
        {
            var fromNation = game.map.GetNationWithId(int.Parse(actionData["FromNationId"].ToString()));
            var toNation = game.map.GetNationWithId(int.Parse(actionData["ToNationId"].ToString()));

            var troops = int.Parse(actionData["Troops"].ToString());

            newAction = ActionFactory.Instance.CreateMoveTroopAction(player, fromNation, toNation, troops);
        }
        else if ( actionType == PlayerActionType.GIVE_CARD_ACTION )
        {
            // Besides the dealt card, the deck index and the full card list are passed on so the
            // receiver's deck matches the sender's.
            var nationCard = game.GetCardForNation( int.Parse(actionData["CardNationId"].ToString()) );
            var deckIdx = int.Parse(actionData["DeckIndex"].ToString());

            var cardNationIds = actionData["CardNationIds"] as ArrayList;
            var cardList = new List<Card>();
            for (var i = 0; i < cardNationIds.Count; i++)
            {
                cardList.Add(game.GetCardForNation(int.Parse(cardNationIds[i].ToString())));
            }

            newAction = ActionFactory.Instance.CreateGiveCardAction(player, nationCard, deckIdx, cardList );
        }
        else if ( actionType == PlayerActionType.REINFORCE_AND_DELETE_CARDS_ACTION )
        {
            var cardNationIds = actionData["CardNationIds"] as ArrayList;
            var cardList = new List<Card> ();
            for (var i = 0; i < cardNationIds.Count; i++)
            {
                cardList.Add( game.GetCardForNation ( int.Parse( cardNationIds [ i ].ToString() ) ) );
            }

            var troops = int.Parse ( actionData[ "Troops" ].ToString() );

            newAction = ActionFactory.Instance.CreateReinforceAndDeleteCardsAction ( player, troops, cardList );
            
        }
        else if ( actionType == PlayerActionType.SINGLE_NATION_REINFORCEMENT_ACTION)
        {
            var nationCard = game.GetCardForNation( int.Parse( actionData[ "CardNationId" ].ToString() ) );
            
            newAction = ActionFactory.Instance.CreateSingleNationReinforcementAction(player, nationCard);
        }
        if (newAction != null)
        {
            player.AddActionToQueue(newAction);
        }
    }

    /// <summary>
    /// Pings go out only while connected, the match is running and the local player has not lost.
    /// The check comes before the increment, so four unanswered pings pass, and the fifth, seeing a
    /// counter of 4, starts a reconnect after about fifteen seconds at the three-second interval.
    /// </summary>
    void SendPing()
    {
        if (connectionState != ConnectionState.CONNECTED  || Game.Finished || Game.GetPlayerWithId(Online.userId).Lost)
        {
            return;
        }

        var ht = new Hashtable();
        ht.Add("Command", "Ping");
        Online.Send(ht);

        if (unansweredPings > 3)
        {
            reconnectAttempts = 0;
            Reconnect();
        }

        unansweredPings++;
    }

    /// <summary>
    /// Replaces the whole game state with the server copy, then refreshes the tool, turn label, UI
    /// and status in that order.
    /// </summary>
    void ApplyResynch(Hashtable gameHt)
    {
        game.UpdateState(gameHt);
        UpdatePlayerTool();
        UpdatePlayersTurnLabel();
        UpdateUserInterface();
        UpdateStatusLabel(game.GetActivePlayer());
    }

    /// <summary>
    /// Drops and reopens the socket, counts the attempt and shows it on the panel, for example
    /// "(2)" on the second try. RECONNECTING makes Update retry after five seconds if the socket
    /// stays closed.
    /// </summary>
    void Reconnect()
    {
        Online.Disconnect();
        Online.Connect();

        reconnectAttempts++;
        reconnectAgainDelay = 5;

        Debug.Log ("Reconnecting... (" + reconnectAttempts + " attempts)");
        connectionState = ConnectionState.RECONNECTING;

        reconnectPanel.SetActive(true);
        reconnectLabel.text = Localization.Instance.Localize("Reconnecting") + " (" + reconnectAttempts + ")";
    }

    /// <summary>
    /// Requests the full match state. Until the reply arrives, SYNCHING ignores every other
    /// command.
    /// </summary>
    void Resynch()
    {
        connectionState = ConnectionState.SYNCHING;

        var ht = new Hashtable();
        ht.Add("Command", "Resynch");
        ht.Add("MatchId", matchId);
        Online.Send(ht);
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Runs whenever any player starts a turn. The card button is set first, then the tool, turn
    /// label and UI for the new active player.
    /// </summary>
    private void HandlePlayerOnPlayerDidStartTurnEvent(Player player)
    {
        UpdateCardExchangeButton();
        UpdatePlayerTool();
        UpdatePlayersTurnLabel();
        UpdateUserInterface();
    }

    /// <summary>
    /// Offers the card exchange only to the local human on turn. Three cards are checked as a set.
    /// Four cards test each three-card subset with one card removed (with A,B,C,D: BCD, ACD, ABD,
    /// ABC) and stop at the first that qualifies. Five cards always show the button; more keep it
    /// hidden.
    /// </summary>
    void UpdateCardExchangeButton()
    {
        CardExchangeButton.SetActive(false);
        var player = game.GetActivePlayer();

        if (!IsPlayerLocal(player) || player.playerType != PlayerType.HUMAN_PLAYER_TYPE)
        {
            return;
        }

        var cardCount = player.Cards.Count;

        switch ( cardCount )
        {

            case 0:
            case 1:
            case 2:
                break;
            
            case 3:
                if ( CardsViewController.Instance.checkForExchange( player.Cards, true ) )
                {
                    CardExchangeButton.SetActive(true);
                }

                break;
            
            case 4:

                foreach ( Card card in player.Cards )
                {
                    var copy = new List <Card> ( player.Cards );
                    copy.Remove ( card );
                    if ( CardsViewController.Instance.checkForExchange( copy, true ) )
                    {
                        CardExchangeButton.SetActive(true);
                        return;
                    }
                }

                break;

            case 5:
                CardExchangeButton.SetActive(true);
                break;
                
            default:
                CardExchangeButton.SetActive(false);
                break;
                
        }
    }

    /// <summary>
    /// Reacts only to actions whose origin is local. Attacks may hand off to the move tool, and
    /// phase changes reselect the tool.
    /// </summary>
    private void HandlePlayerOnActionDidExecuteEvent(PlayerAction action)
    {
        if (IsPlayerLocal(action.ActionOrigin))
        {
            switch (action.ActionType)
            {
                case PlayerActionType.ATTACK_ACTION:
                    AttackActionExecuted(action as AttackAction);
                    break;

                case PlayerActionType.MOVE_TROOPS_ACTION:
                    MoveTroopActionExecuted(action as MoveTroopAction);
                    break;

                case PlayerActionType.PLACE_TROOP_ACTION:
                    AddReinforcementsActionExecuted(action as PlaceTroopAction);
                    break;

                case PlayerActionType.END_TURN_ACTION:
                    break;
                
                case PlayerActionType.SET_PLAYER_PHASE_ACTION:
                    UpdatePlayerTool();
                    break;

            }
        }
    }

    /// <summary>
    /// After a conquest, up to two troops may follow into the new nation while one stays behind: 5
    /// troops allow min(4, 2) = 2, 2 troops allow 1, and 1 troop allows none, which clears the
    /// attack selection instead. A failed attack that leaves the attacker with one troop or fewer
    /// also clears the selection. The casts expect the attack tool to be the active tool.
    /// </summary>
    private void AttackActionExecuted(AttackAction action)
    {
        if (action.ConqueredNation)
        {
            int troopsAddIfPossible = 2;
            var availableTroopsToMove = Mathf.Max(0, Mathf.Min(action.AttackingNation.Troops - 1, troopsAddIfPossible));
            
            if ( availableTroopsToMove > 0 )
            {
                var moveTroopTool = GetPlayerTool(PlayerTools.MOVE_TROOP_TOOL) as MoveTroopTool;
                moveTroopTool.Init(action.AttackingNation, action.DefendingNation, availableTroopsToMove);
                ActivatePlayerTool(moveTroopTool);
            }
            else
            {
                var attackTool = playerTool as AttackNationTool;

                attackTool.SelectedNation = null;
                attackTool.nationToAttack = null;
                attackTool.UpdateUserInterface();
            }
        }
        else
        {
            var attackTool = playerTool as AttackNationTool;

            if (action.AttackingNation.Troops <= 1)
            {
                attackTool.SelectedNation = null;
                attackTool.nationToAttack = null;
            }
        }
    }

    private void AddReinforcementsActionExecuted(PlaceTroopAction action)
    {
    }

    private void MoveTroopActionExecuted(MoveTroopAction action)
    {
    }

    /// <summary>
    /// Queues an end-turn for the active player without checking locality, and sends it when
    /// online.
    /// </summary>
    public void EndLocalPlayerTurn()
    {
        var player = game.GetActivePlayer();

        var endTurnAction = ActionFactory.Instance.CreateEndTurnAction(player);
        player.AddActionToQueue(endTurnAction);

        if (online)
        {
            SendAction(endTurnAction);
        }
    }

    /// <summary>
    /// Cancel goes straight to the active tool.
    /// </summary>
    public void onCancel()
    {
        playerTool.onCancel();
    }

    /// <summary>
    /// Darkens every owned nation except those the current player holds in the reinforced
    /// continent, so only the nations eligible for continent troops keep their color. Continents
    /// are matched by contName.
    /// </summary>
    public void AddHighlightReinforcementContinentNation(Player actualPlayer, Continent continentReinforced)
    {
        foreach (Player otherPlayer in game.Players)
        {
            foreach (Nation n in otherPlayer.NationsOwned)
            {
                if (otherPlayer.playerId != actualPlayer.playerId
                    || otherPlayer.playerId == actualPlayer.playerId && !n.continent.contName.Equals(continentReinforced.contName))
                {
                    EffectManager.instance.AddEffect(
                        new ChangeColorEffect(
                            1f,
                            ColorManager.GetDarkenColor(otherPlayer.colorId),
                            n.gameObject,
                            null));
                }
            }
        }
    }

    /// <summary>
    /// Returns each nation owned by a player in game.Players to that owner's normal color, undoing
    /// the continent highlight.
    /// </summary>
    public void RemoveHighlightReinforcementContinentNation()
    {
        foreach (Player otherPlayer in game.Players)
        {
            foreach (Nation n in otherPlayer.NationsOwned)
            {
                EffectManager.instance.AddEffect(
                    new ChangeColorEffect(
                        1f,
                        ColorManager.getColor(otherPlayer.colorId),
                        n.gameObject,
                        null));
            }
        }
    }

    /// <summary>
    /// Phase-advance button for the local active player. Reinforcements are committed through the
    /// placement tool. In rounds 0 and 1 the turn then ends outright; later, a player without
    /// continents goes to ATTACK under DIGITAL turns or ends the turn, while a player with
    /// continents goes to CONTINENT_REINFORCEMENTS. Each resulting action is queued locally and
    /// sent when online.
    /// </summary>
    public void EndPhase()
    {
        var player = game.GetActivePlayer();
        AudioManager.instance.PlaySfx("snd_button");

        if (IsPlayerLocal(player))
        {
            // The cast expects the active tool to be a PlaceTroopTool during this phase.
            if (player.phase == PlayerPhase.REINFORCEMENTS )
            {
                ((PlaceTroopTool)playerTool).doAction();

                if (game.RoundNumber < 2)
                {
                    var endTurnAction = ActionFactory.Instance.CreateEndTurnAction ( player );
                    player.AddActionToQueue ( endTurnAction );

                    if (online)
                    {
                        SendAction ( endTurnAction );
                    }
                }
                else
                {
                    if (player.GetOwnedContinents().Count == 0)
                    {
                        player.attackedThisTurn = false;

                        if (game.TurnType == TurnType.DIGITAL_TURN_TYPE)
                        {
                            var setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction ( player, PlayerPhase.ATTACK );
                            player.AddActionToQueue( setPlayerPhaseAction );

                            if (online)
                            {
                                SendAction ( setPlayerPhaseAction );
                            }
                            CardExchangeButton.SetActive(false);
                        }
                        else
                        {
                            RemoveHighlightReinforcementContinentNation();
                            var endTurnAction = ActionFactory.Instance.CreateEndTurnAction ( player );
                            player.AddActionToQueue ( endTurnAction );

                            if (online)
                            {
                                SendAction ( endTurnAction );
                            }
                        }
                    }
                    else
                    {
                        var setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction ( player, PlayerPhase.CONTINENT_REINFORCEMENTS );
                        player.AddActionToQueue ( setPlayerPhaseAction );

                        if (online)
                        {
                            SendAction ( setPlayerPhaseAction );
                        }
                    }
                }

            }
            else if( player.phase == PlayerPhase.CONTINENT_REINFORCEMENTS)
            {
                RemoveHighlightReinforcementContinentNation();
                ((ContinentReinforcementTool)playerTool).doAction();
                player.attackedThisTurn = false;

                if (game.TurnType == TurnType.DIGITAL_TURN_TYPE)
                {
                    var setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction ( player, PlayerPhase.ATTACK );
                    player.AddActionToQueue( setPlayerPhaseAction );

                    if (online)
                    {
                        SendAction ( setPlayerPhaseAction );
                    }
                    CardExchangeButton.SetActive(false);
                }
                else
                {
                    RemoveHighlightReinforcementContinentNation();
                    var endTurnAction = ActionFactory.Instance.CreateEndTurnAction ( player );
                    player.AddActionToQueue ( endTurnAction );

                    if (online)
                    {
                        SendAction ( endTurnAction );
                    }
                }
                
            }
            else if (player.phase == PlayerPhase.ATTACK)
            {
                RemoveHighlightReinforcementContinentNation();
                if (player.attackedThisTurn)
                {
                    if (playerTool.GetType() == typeof(MoveTroopTool))
                    {
                        ActivatePlayerTool(GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
                    }
                    else
                    {
                        var setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction ( player, PlayerPhase.FORTIFY );
                        player.AddActionToQueue( setPlayerPhaseAction );

                        if (online)
                        {
                            SendAction ( setPlayerPhaseAction );
                        }
                    }
                }
                else
                {
                    ataquePopUp.SetActive(true);
                    player.attackedThisTurn = true;
                }
            }
            else if (player.phase == PlayerPhase.FORTIFY)
            {
                RemoveHighlightReinforcementContinentNation();
                if (player.Cards.Count != 5)
                {
                    if (player.NumberOfConqueredNationsInTurn >= 2 || (player.NumberOfConqueredNationsInTurn == 1 && player.exchangesMade < 3) )
                    {
                        var card = game.PickCard();
                        var giveCardAction = ActionFactory.Instance.CreateGiveCardAction ( player, card, game.currentCardIndex, game.cardsList );
                        player.AddActionToQueue(giveCardAction);
                        player.hasReceivedCardThisTurn = true;

                        if (online)
                        {
                            SendAction(giveCardAction);
                        }
                    }
                }

                // After three or more turns without an ad, an in-game ad is shown on the turn of a
                // human whose name equals the stored PlayerName, and the count restarts at 0.
                if ( game.turnNoAds >= 3 && game.GetActivePlayer(). playerType == PlayerType.HUMAN_PLAYER_TYPE && global::Game.Instance.GetActivePlayer().playerName.Equals(PlayerPrefs.GetString("PlayerName")))
                {
                    game.turnNoAds = 0;
                    PublicityController.Instance.ShowPublicity(PlayerPrefs.HasKey("fnaInGame"),PlacementsEnum.IN_GAME,"In-Game Ad", true);
                }
                var setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction ( player, PlayerPhase.CARDS );
                player.AddActionToQueue( setPlayerPhaseAction );

                if (online)
                {
                    SendAction( setPlayerPhaseAction );
                }
            }
            else if ( player.phase == PlayerPhase.CARDS )
            {
                RemoveHighlightReinforcementContinentNation();
                var endTurnAction = ActionFactory.Instance.CreateEndTurnAction ( player );
                player.AddActionToQueue ( endTurnAction );

                if (online)
                {
                    SendAction ( endTurnAction );
                }
            }
        }
    }

    /// <summary>
    /// Clearing the marker makes the next EndPhase press open the attack confirmation again.
    /// </summary>
    public void AttackPopUpCancelled()
    {
        AudioManager.instance.PlaySfx("snd_back");
        ataquePopUp.SetActive(false);
        game.GetActivePlayer().attackedThisTurn = false;

    }

    /// <summary>
    /// Picks the tool for the active player. Remote players get none, which disables the current
    /// one. A local player with pending messages gets the message tool first; otherwise the round
    /// type and phase decide. If no case matches, the previous tool stays enabled.
    /// </summary>
    public void UpdatePlayerTool()
    {
        var actualPlayer = game.GetActivePlayer();

        if ( IsPlayerLocal(actualPlayer) )
        {
            var msgs = messages[actualPlayer.playerId];

            if ( msgs.Count == 0 )
            {
                if ( game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND )
                {
                  ActivatePlayerTool( GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL) );
                }
                else if ( game.RoundType == RoundType.SECOND_REINFORCEMENTS_ROUND )
                {
                  ActivatePlayerTool( GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL) );
                }
                else if ( game.RoundType == RoundType.NORMAL_ROUND && actualPlayer.PlayerPhase == PlayerPhase.REINFORCEMENTS )
                {
                    ActivatePlayerTool( GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL) );
                }
                else if( actualPlayer.PlayerPhase == PlayerPhase.CONTINENT_REINFORCEMENTS )
                {
                    ActivatePlayerTool( GetPlayerTool(PlayerTools.CONTINENT_REINFORCEMENTS_TOOL) );
                }
                else if ( actualPlayer.PlayerPhase == PlayerPhase.ATTACK )
                {
                    ActivatePlayerTool( GetPlayerTool( PlayerTools.ATTACK_NATION_TOOL ) );
                }
                else if ( actualPlayer.PlayerPhase == PlayerPhase.FORTIFY )
                {
                    ActivatePlayerTool( GetPlayerTool( PlayerTools.FORTIFY_TROOP_TOOL ) );
                }
                else if ( actualPlayer.PlayerPhase == PlayerPhase.CARDS )
                {
                    ActivatePlayerTool( GetPlayerTool( PlayerTools.CARDS_TOOL ) );
                }
            }
            else
            {
                ActivatePlayerTool(GetPlayerTool(PlayerTools.MESSAGE_TOOL));
            }
        }
        else
        {
            ActivatePlayerTool(null);
        }
    }

    /// <summary>
    /// Both reinforcement phases share the placing title. Any phase outside the listed ones clears
    /// the status text.
    /// </summary>
    public void UpdateStatusLabel(Player player)
    {
        switch (player.phase)
        {
            case PlayerPhase.REINFORCEMENTS:
                playersBanner.UpdateStatus(Localization.Instance.Localize("PlacingTitle"));
                break;
            case PlayerPhase.CONTINENT_REINFORCEMENTS:
                playersBanner.UpdateStatus(Localization.Instance.Localize("PlacingTitle"));
                break;
            case PlayerPhase.ATTACK:
                playersBanner.UpdateStatus(Localization.Instance.Localize("AttackingTitle"));
                break;
            case PlayerPhase.FORTIFY:
                playersBanner.UpdateStatus(Localization.Instance.Localize("FortifyTitle"));
                break;
            case PlayerPhase.CARDS:
                playersBanner.UpdateStatus(Localization.Instance.Localize("CardTitle"));
                break;
            default:
                playersBanner.UpdateStatus("");
                break;
        }
    }

    /// <summary>
    /// Refreshes everything tied to whose turn it is. For a remote active player the status button
    /// and the attack and placement panels are hidden. In offline hot-seat games the card and
    /// objective buttons lock during CPU turns and unlock for humans. Colors are retinted for the
    /// new player, the attack target colors become transparent, and a local player gets the full
    /// turn-change display while others get a slide banner. CPU turns in round 0 skip both.
    /// </summary>
    private void UpdatePlayersTurnLabel()
    {
        var player = game.GetActivePlayer();
        if (player != null)
        {
            if (!IsPlayerLocal(player))
            {
                StatusButton.gameObject.SetActive(false);
                if ( !online && game.humanPlayersOnGame != 1)
                {
                    secretObjectiveButton.interactable = false;
                }
                if ( !online && game.humanPlayersOnGame != 1 )
                {
                    cardsButton.interactable = false;
                }
                ataque.SetActive(false);
                incorporacion.SetActive(false);
            }
            else {
                if ( !online && game.humanPlayersOnGame != 1)
                {
                    secretObjectiveButton.interactable = true;
                }
                if ( !online )
                {
                    cardsButton.interactable = true;
                }
            }

            var backgroundColor = ColorManager.getColor(player.colorId); // UPDATE THE CURRENT COLORS NOT THE BANNER

            playersBanner.NextPlayer(player.playerId);

            currentPlayerSelectedNationTroopsToAdd.text = "";
            foreach (var image in currentPlayerAddTroopImages)
            {
                image.color = backgroundColor;
            }
            foreach (var image in AttackFromCountryColorImgs) {
                image.color = backgroundColor;
            }
            AttackToCountryRing.color = new Color(0f, 0f, 0f, 0f);
            foreach (var image in AttackToCountryColorImgs) {
                image.color = new Color(0f, 0f, 0f, 0f);
            }

            miniBanner.ShowActivePlayer(player);

            if (game.roundNumber == 0 && player.playerType == PlayerType.CPU_PLAYER_TYPE)
            {
                return;
            }

            if (IsPlayerLocal(player))
            {
                turnChange.Init(player);
            } 
            else
            {
                var slideBanner = Instantiate(SlideBannerPlayerChangeObj);
                slideBanner.GetComponent<SlideBannerPlayerChange>().Init(player);
                slideBanner.transform.SetParent(SlideBannerContainer.transform);
                slideBanner.transform.localScale = new Vector3(1, 1, 1);
                slideBanner.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

                // Previously listed banners are destroyed before the new one is recorded, so at
                // most one slide banner from this list stays on screen.
                slideBanners.ForEach(b =>
                {
                    Destroy(b.gameObject);
                });

                slideBanners.Add(slideBanner);
            }
        }
    }

    /// <summary>
    /// Waits until the turn-order panel is hidden, then starts the turn-change display for the
    /// given player.
    /// </summary>
    IEnumerator CheckForTurnOrderToClose(Player activePlayer)
    {
        yield return new WaitUntil( () => { return !newPlayersTurnOrder.panel.activeInHierarchy; } );
        turnChange.Init(activePlayer);
    }

    /// <summary>
    /// The tool's own UI refreshes only for a local player, but the status label refreshes for any
    /// active player.
    /// </summary>
    private void UpdateUserInterface()
    {
        var actualPlayer = game.GetActivePlayer();

        if (IsPlayerLocal(actualPlayer) && playerTool != null)
        {
            playerTool.UpdateUserInterface();
        }

        UpdateStatusLabel(actualPlayer);
    }

    /// <summary>
    /// Finds the tool component with FindObjectOfType on each call. That search skips inactive
    /// GameObjects, so tool objects must stay active; ActivatePlayerTool toggles their enabled flag
    /// instead. Null comes back for an unlisted tool type or when none exists.
    /// </summary>
    public LocalPlayerTool GetPlayerTool(PlayerTools toolType)
    {
        LocalPlayerTool tool = null;

        switch (toolType)
        {
            case PlayerTools.ATTACK_NATION_TOOL:
                tool = FindObjectOfType(typeof(AttackNationTool)) as AttackNationTool;
                break;
            case PlayerTools.MOVE_TROOP_TOOL:
                tool = FindObjectOfType(typeof(MoveTroopTool)) as MoveTroopTool;
                break;
            case PlayerTools.FORTIFY_TROOP_TOOL:
                tool = FindObjectOfType(typeof(FortifyTroopTool)) as FortifyTroopTool;
                break;
            case PlayerTools.MESSAGE_TOOL:
                tool = FindObjectOfType(typeof(MessageTool)) as MessageTool;
                break;
            case PlayerTools.PLACE_TROOP_TOOL:
                tool = FindObjectOfType(typeof(PlaceTroopTool)) as PlaceTroopTool;
                break;

            case PlayerTools.CARDS_TOOL:
                tool = FindObjectOfType(typeof(CardsTool)) as CardsTool;
                break;
            case PlayerTools.CONTINENT_REINFORCEMENTS_TOOL:
                tool = FindObjectOfType(typeof(ContinentReinforcementTool)) as ContinentReinforcementTool;
                break;

        }

        return tool;
    }

    /// <summary>
    /// Disables the old tool, enables the new one, stores it and refreshes its UI. Passing null
    /// leaves no active tool. Passing the current tool disables and then re-enables it.
    /// </summary>
    public void ActivatePlayerTool(LocalPlayerTool tool)
    {
        if (playerTool != null)
        {
            playerTool.enabled = false;
        }

        if (tool != null)
        {
            tool.enabled = true;
        }
        
        playerTool = tool;

        if (playerTool != null)
        {
            playerTool.UpdateUserInterface();    
        }
    }

    /// <summary>
    /// Online shows the local player's cards. Offline with one human it shows the first non-CPU
    /// player's cards; in hot-seat games it shows the active player's.
    /// </summary>
    public void ShowCards()
    {
        AudioManager.instance.PlaySfx("snd_MapMenu");
        if (online)
        {
            foreach (var player in game.Players)
            {
                if (IsPlayerLocal(player))
                {
                    cardsViewController.ShowCardsForPlayer(player);
                }
            }
        }
        else
        {
            if (game.humanPlayersOnGame != 1) {
                cardsViewController.ShowCardsForPlayer(game.GetActivePlayer());
            }
            else
            {
                foreach (Player p in game.Players)
                {
                    if (IsPlayerLocal(p))
                    {
                        cardsViewController.ShowCardsForPlayer(p);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the local active player straight to FORTIFY, bypassing the card and ad handling that
    /// EndPhase performs.
    /// </summary>
    public void Fortify()
    {
        var player = game.GetActivePlayer();

        if (IsPlayerLocal(player))
        {
            var setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction ( player, PlayerPhase.FORTIFY );
            player.AddActionToQueue(setPlayerPhaseAction);

            if (online)
            {
                SendAction(setPlayerPhaseAction);
            }
        }
    }

    /// <summary>
    /// Offline, a finished match leaves without saving and an unfinished one asks whether to save.
    /// Online it always leaves the room.
    /// </summary>
    public void Quit()
    {
        AudioManager.instance.PlaySfx("snd_button");

        if (!online)
        {
            ExitPanel.SetActive(false);
            if (game.Finished)
            {
                QuitWithoutSaving();
            }
            else
            {
                ExitSavePanel.SetActive(true);
            }
        }
        else
        {
            LeaveMatch();
        }
    }

    /// <summary>
    /// When an ad is due, a true return from ShowVideo leaves the save and scene change to the
    /// completion callback, while a false return does them at once. QuitWithoutSaving and
    /// LeaveMatch follow the same pattern.
    /// </summary>
    public void QuitSaving()
    {
        if(Ads.instance.ShouldShowAd){
            if(Ads.instance.ShowVideo( "AfterGameVideo", null, (adFinished,adNetwork)=>{
                    AudioManager.instance.PlaySfx("snd_button");
                    SaveGame();
                    SceneManager.LoadScene("Menu");
                })){
                Debug.Log("DoNothing");
            }else{
                AudioManager.instance.PlaySfx("snd_button");
                SaveGame();
                SceneManager.LoadScene("Menu");
            }
        }else{
            AudioManager.instance.PlaySfx("snd_button");
            SaveGame();
            SceneManager.LoadScene("Menu");    
        }
    }

    /// <summary>
    /// Same ad flow as QuitSaving, but the save file is deleted before returning to the menu.
    /// </summary>
    public void QuitWithoutSaving()
    {
        if(Ads.instance.ShouldShowAd){
            if(Ads.instance.ShowVideo( "AfterGameVideo", null, (adFinished,adNetwork)=>{
                    AudioManager.instance.PlaySfx("snd_button");
                    EraseSaveFile();
                    SceneManager.LoadScene("Menu");
            })){
                Debug.Log("DoNothing");
            }else{
                AudioManager.instance.PlaySfx("snd_button");
                EraseSaveFile();
                SceneManager.LoadScene("Menu");
            }
        }else{
            AudioManager.instance.PlaySfx("snd_button");
            EraseSaveFile();
            SceneManager.LoadScene("Menu");
        }
    }

    void OnApplicationQuit()
    {
        // A finished offline match had its save erased and is not written back.
        if (!online && !game.Finished)
        {
            SaveGame();    
        }
    }

    /// <summary>
    /// The log line runs on every pause and resume. Saving happens only on pausing, and only for
    /// unfinished offline matches.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        Debug.Log("PAUSE: FILE SAVED");
        if (!online && !game.Finished)
        {
            if (pause)
            {
                SaveGame();
            }
        }
    }

    /// <summary>
    /// Deletes the file that SaveContents writes. File.Delete does not throw when the file does not
    /// exist.
    /// </summary>
    private void EraseSaveFile()
    {
        File.Delete(Application.persistentDataPath + "/tegsavegame.teg");
    }

    /// <summary>
    /// Game writes its state into a hashtable, which is serialized to JSON and written to the save
    /// file.
    /// </summary>
    private void SaveGame()
    {
        var ht = new Hashtable( );
        game.SaveState(ht);

        var jsonText = ht.toJson();
        SaveContents(jsonText);
     }

    /// <summary>
    /// Opened with append set to false, so each save replaces the previous file.
    /// </summary>
    private void SaveContents(string text)
    {
        using (TextWriter writer = new StreamWriter(Application.persistentDataPath + "/tegsavegame.teg", false))
        {
            writer.Write(text);
            writer.Flush();
            writer.Close();
        }
    }

    /// <summary>
    /// Leaving means asking the server to move this client to the room "nomansland". The scene
    /// changes only when JoinRoomSuccess arrives, which leavingMatch makes the handlers act on.
    /// </summary>
    private void LeaveMatch()
    {
        if (Ads.instance.ShouldShowAd)
        {
            if (Ads.instance.ShowVideo("AfterGameVideo", null, (adFinished, adNetwork) =>
            {
                leavingMatch = true;
                var quitGame = new Hashtable( );
                quitGame.Add("Command", "JoinRoom");
                quitGame.Add("RoomId", "nomansland");
                Online.Send(quitGame);
            }))
            {
                Debug.Log("DoNothing");
            }
            else
            {
                leavingMatch = true;
                var quitGame = new Hashtable( );
                quitGame.Add("Command", "JoinRoom");
                quitGame.Add("RoomId", "nomansland");
                Online.Send(quitGame);
            }
        }
        else
        {
            leavingMatch = true;
            var quitGame = new Hashtable( );
            quitGame.Add("Command", "JoinRoom");
            quitGame.Add("RoomId", "nomansland");
            Online.Send(quitGame);
        }
    }

    /// <summary>
    /// Wraps an action for the server with the match id and sender id. ActionData is the action's
    /// own SaveState, which receiving clients read in HandleGameMessage. The local queue already
    /// has the action, so nothing is applied here.
    /// </summary>
    public void SendAction(PlayerAction action)
    {
        var ht = new Hashtable();
        ht.Add("Command", "GameMessage");
        ht.Add("MatchId", matchId);
        ht.Add("SenderId", Online.userId);
        ht.Add("ActionData", action.SaveState());
        Online.Send(ht);
    }

    /// <summary>
    /// Gives up on reconnecting: the socket closes and the Menu scene loads.
    /// </summary>
    public void QuitReconnecting()
    {
        Online.Disconnect();
        Application.LoadLevel("Menu");
    }

    // Conquisted Country Methods

    public void ShowConquistedCountryBanner()
    {
        // The banner takes the active player's color from the first add-troop image. It is
        // collapsed to zero width at full opacity, widened back over 0.5 s, and its text banner
        // fades in when the widening ends. Invoke calls HideConquistedCountryBanner by name after
        // 1.5 s, so renaming that method would silently stop the hide.
        colorCircleConquistedBanner.color = currentPlayerAddTroopImages[0].color;
        textConquistedCountryBanner.color = currentPlayerAddTroopImages[0].color;
        textConquistedCountryBanner.text = AttackToCountry.text;
        textConquistedCountryBanner.text = ToContinent;
        imageConquistedCountryBanner.SetActive(true);

        widthBanner = imageConquistedCountryBanner.GetComponent<RectTransform>().sizeDelta.x;
        imageConquistedCountryBanner.GetComponent<RectTransform>().sizeDelta = new Vector2(0, imageConquistedCountryBanner.GetComponent<RectTransform>().sizeDelta.y);
        var conquisteImage = imageConquistedCountryBanner.GetComponent<Image>();
        conquisteImage.color = new Color(conquisteImage.color.r, conquisteImage.color.g, conquisteImage.color.b, 1);
        EffectManager.instance.AddEffect(
                    new WidenEffect(
                        widthBanner, 0.5f,
                        imageConquistedCountryBanner.GetComponent<RectTransform>(), 
                        ()=>{
                            changeAlpha(1, conquistedCountryBanner);
                        } ));
        Invoke("HideConquistedCountryBanner", 1.5f);
    }

    /// <summary>
    /// Fades a whole hierarchy toward the given alpha through addAlphaToChild.
    /// </summary>
    public void changeAlpha(float maxAlpha, GameObject objetive)
    {
        addAlphaToChild(objetive.transform, maxAlpha);
    }
    
    /// <summary>
    /// Applied recursively to each node. Fading to 1 activates the object first; fading to 0
    /// deactivates it after the fade finishes. Any Image and Text on the node get their own
    /// FadeEffect. Because the values are compared exactly with 1 and 0, any other alpha neither
    /// activates nor deactivates anything.
    /// </summary>
    private void addAlphaToChild(Transform aChild, float maxAlpha)
    {
        if (maxAlpha == 1) aChild.gameObject.SetActive(true);
        var image = aChild.gameObject.GetComponent<Image>();
        if (image)
        {
            EffectManager.instance.AddEffect(
                    new FadeEffect(
                        maxAlpha,
                        0.5f,
                        image,
                        () =>
                        {
                            if (maxAlpha == 0) aChild.gameObject.SetActive(false);
                        }
                        ));
        }
        var text = aChild.gameObject.GetComponent<Text>();
        if (text)
        {
            EffectManager.instance.AddEffect(
                    new FadeEffect(
                        maxAlpha,
                        0.5f,
                        text, () =>
                        {
                            if (maxAlpha == 0) aChild.gameObject.SetActive(false);
                        }
                        ));
        }

        foreach (Transform child in aChild.transform)
        {
            addAlphaToChild(child, maxAlpha);
        }
    }

    /// <summary>
    /// Fades both banner parts to zero. addAlphaToChild then deactivates them once the fades
    /// finish.
    /// </summary>
    public void HideConquistedCountryBanner() {
        changeAlpha(0, conquistedCountryBanner);
        changeAlpha(0, imageConquistedCountryBanner);
    }

    #endregion
}

#endregion
