// The "Map" scene (an offline or online match): the map read from map.json (nations with their
// sprite, tank sprite and troop label, continents, neighbours, islands, card types), the game and
// its controllers, the player tools, the action prefabs and the in-game UI, as the saved scene held
// them. Panels the game shows later start hidden. Also the small helpers both this builder and the
// GameOptions builder use.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
	// ---- the map's data file ----

	sealed class MapData
	{
		/// <summary>
		/// Property names are lower-case to match map.json's keys, since System.Text.Json matches
		/// names case-sensitively by default; a key with no matching property is ignored, and the
		/// property keeps its default (0 or null).
		/// </summary>
		public int initialReinforcementCount { get; set; }
		public int minRoundReinforcementCount { get; set; }
		/// <summary>
		/// BuildMap reads this with Select, so a file without a continents key leaves it null, and
		/// the build fails there with a null reference rather than with an empty map.
		/// </summary>
		public ContinentData[] continents { get; set; }
		/// <summary>
		/// Nation ids, turned into Nation objects in BuildMap only after every nation exists; an id
		/// outside 0 to nations.Length - 1 throws IndexOutOfRangeException there.
		/// </summary>
		public int[] islands { get; set; }
		/// <summary>
		/// BuildMap stores each nation at the index given by its own id, in an array as long as
		/// this one. So the ids must be exactly 0 to Length - 1, each used once.
		/// </summary>
		public NationData[] nations { get; set; }
	}

	sealed class ContinentData
	{
		/// <summary>
		/// Parsed case-sensitively into the contName enum in BuildMap, and also compared as a plain
		/// string with NationData.continent to find the continent's members. A value that names no
		/// enum member throws ArgumentException.
		/// </summary>
		public string contName { get; set; }
		/// <summary>
		/// Copied unchanged into Continent.value; nothing here checks its range.
		/// </summary>
		public int value { get; set; }
		public string localizationKey { get; set; }
	}

	sealed class NationData
	{
		public int id { get; set; }
		public string localizationKey { get; set; }
		/// <summary>
		/// Must equal some ContinentData.contName exactly. A nation whose string matches no
		/// continent is left out of every continent's list, with no error.
		/// </summary>
		public string continent { get; set; }
		/// <summary>
		/// Parsed case-sensitively into CardType; an unknown name throws ArgumentException and
		/// stops the scene build.
		/// </summary>
		public string cardType { get; set; }
		/// <summary>
		/// Taken one-way as written: if nation 2 lists 5, nation 5 only gets 2 as a neighbour when
		/// its own list also holds 2.
		/// </summary>
		public int[] neighbours { get; set; }
	}

	static MapData ReadMap ()
	{
		// The file is looked for beside the host's assembly, not in the working directory, so the
		// host can be started from any folder.
		string path = Path.Combine (AppContext.BaseDirectory, "map.json");
		// A missing file throws FileNotFoundException and malformed JSON throws JsonException.
		// Either one ends the scene build before any map object exists.
		return JsonSerializer.Deserialize<MapData> (File.ReadAllText (path));
	}

	// ---- helpers ----

	/// <summary>A new object under parent (a root object when parent is null).</summary>
	static GameObject Node (GameObject parent, string name, bool active = true)
	{
		// A new object starts at the scene root with an identity transform. Every builder here
		// creates its objects through this method.
		var go = new GameObject (name);
		// With worldPositionStays false the child keeps its identity local transform under the
		// parent, instead of being shifted to hold its old world position.
		if (parent != null)
			go.transform.SetParent (parent.transform, false);
		// Deactivating the object also makes all its later children inactive in the hierarchy.
		// Commands.Find and Commands.Named rank active objects first, so among objects that share
		// a name, the hidden ones come after the visible ones for "Name#N".
		if (!active)
			go.SetActive (false);
		return go;
	}

	/// <summary>A new object under parent carrying a new T.</summary>
	static T Child<T> (GameObject parent, string name, bool active = true) where T : Component
	{
		// The component is added after the active flag is set, so a T created with active false
		// sits on an inactive object.
		return Node (parent, name, active).AddComponent<T> ();
	}

	/// <summary>A text under parent showing the given words.</summary>
	static Text Label (GameObject parent, string name, string text = "")
	{
		Text label = Child<Text> (parent, name);
		// Setting the text even when it is the default "" gives every label a known starting
		// value.
		label.text = text;
		return label;
	}

	/// <summary>A text whose words come from the localization table (TextLocalizer).</summary>
	static Text Localized (GameObject parent, string name, string key)
	{
		Text label = Child<Text> (parent, name);
		// Only the key is stored and the label's own text is left alone; the words come from
		// TextLocalizer, looked up by that key in the localization table.
		label.gameObject.AddComponent<TextLocalizer> ().localize = key;
		return label;
	}

	/// <summary>The VolumeManager with its music and effects sliders on the panel.</summary>
	static void Volumes (GameObject panel)
	{
		VolumeManager volume = Add<VolumeManager> ();
		volume.BgSlider = Child<Slider> (panel, "MusicVolume");
		volume.EffectsSlider = Child<Slider> (panel, "EffectsVolume");
		// The slider's new value is dropped, because ChangeBGVolume and ChangeEffectsVolume take
		// no parameter.
		volume.BgSlider.onValueChanged.AddListener (v => volume.ChangeBGVolume ());
		volume.EffectsSlider.onValueChanged.AddListener (v => volume.ChangeEffectsVolume ());
	}

	/// <summary>A button under parent whose onClick the inspector wired to onClick.</summary>
	static Button Press (GameObject parent, string name, UnityAction onClick, bool active = true)
	{
		Button button = Child<Button> (parent, name, active);
		// A null onClick gives a button that does nothing when pressed; BuildDiceDeck and others
		// still get a real Button to reference.
		if (onClick != null)
			button.onClick.AddListener (onClick);
		return button;
	}

	/// <summary>count images under parent, as an inspector array of them.</summary>
	static Image[] Images (GameObject parent, string name, int count = 1)
	{
		// The children are named name0 to name(count-1). With the default count of 1, Images(x,
		// "PlayerColor") gives a one-element array holding "PlayerColor0", and Images(x,
		// "RegroupConector", 2) gives RegroupConector0 and RegroupConector1.
		return Enumerable.Range (0, count).Select (i => Child<Image> (parent, name + i)).ToArray ();
	}

	/// <summary>The managers every scene carries; each keeps a single copy across scene loads.</summary>
	static void Managers ()
	{
		// Both Map and GameOptions call this, so the four managers appear in both scenes.
		Add<FocusController> ();
		Add<PublicityController> ();
		// The native ad popup is built as a scene object and handed to the manager only as its
		// popUpPrefab.
		Add<NativeAdManager> ().popUpPrefab = EngineLoop.MakePrefab (NativeAdPopUp ());
		Add<StoreController> ();
	}

	/// <summary>
	/// Process-wide flag: the LeaveNull registrations are made at most once, however many times
	/// GameOptions and Map are built.
	/// </summary>
	static bool runtimeFieldsLeftNull;

	/// <summary>Reference fields the saved scenes left at None: state the code sets at run time
	/// or tests for null.</summary>
	static void LeaveRuntimeFieldsNull ()
	{
		// A second call returns at once, so each type's field list is registered only on the first
		// scene built.
		if (runtimeFieldsLeftNull)
			return;
		runtimeFieldsLeftNull = true;
		// Fields are named by string, so renaming a field in its class needs the same rename here.
		// Each call lists only fields of that one type.
		EngineLoop.LeaveNull (typeof(Game), "winner", "lastPlayerThatLost", "mostArmiesNation");
		EngineLoop.LeaveNull (typeof(Player), "killer", "PlayerAvatar", "game");
		EngineLoop.LeaveNull (typeof(Nation), "continent");
		EngineLoop.LeaveNull (typeof(GameViewController), "playerTool");
		EngineLoop.LeaveNull (typeof(GameInputViewController), "lastTouchedNation");
		EngineLoop.LeaveNull (typeof(PlaceTroopTool), "selectedNation", "selectedNationGlow");
		EngineLoop.LeaveNull (typeof(ContinentReinforcementTool), "selectedNation", "selectedNationGlow");
		EngineLoop.LeaveNull (typeof(AttackNationTool), "nationToAttack", "targetGlow");
		EngineLoop.LeaveNull (typeof(CardsViewController), "player", "nationToAdd");
		EngineLoop.LeaveNull (typeof(SingleCardViewController), "nation");
		EngineLoop.LeaveNull (typeof(PlayerInBanner), "player");
		EngineLoop.LeaveNull (typeof(GameOverCell), "player");
		EngineLoop.LeaveNull (typeof(UI_Card), "cvg");
		EngineLoop.LeaveNull (typeof(Rules), "current");
	}

	// ---- the Map scene ----

	static void Map ()
	{
		// This runs before any component is added, in the same order GameOptions uses; whichever
		// of the two scenes is built second skips it through the flag.
		LeaveRuntimeFieldsNull ();
		Managers ();
		// Added here rather than in Managers, so only the Map scene has an EffectManager.
		Add<EffectManager> ();

		// The camera carries PinchZoom; BuildBanners hands that component to the top banner.
		GameObject cameraGo = Add ("Main Camera", typeof(Camera), typeof(PinchZoom));
		// Camera.main finds its camera through the MainCamera tag.
		cameraGo.tag = "MainCamera";
		// A z of -10 puts the camera in front of the map objects at z 0. The y of 1.6 moves the
		// view up by that many world units.
		cameraGo.transform.position = new Vector3 (0f, 1.6f, -10f);
		// With an orthographic camera this is half the visible height: 10.5 shows 21 world units
		// from top to bottom.
		cameraGo.GetComponent<Camera> ().orthographicSize = 10.5f;
		PinchZoom pinchZoom = cameraGo.GetComponent<PinchZoom> ();

		// The map is built before Game, so game.map is set at the moment Game is added.
		Map map = BuildMap ();
		Game game = Add<Game> ();
		game.map = map;
		// Its Start clears the objective list, so it starts before GameViewController deals objectives.
		Add<ObjectiveManager> ();

		ActionFactory factory = Add<ActionFactory> ();
		// Each action type is first made as a root object and then turned into a prefab for
		// ActionFactory; the three fields get one prefab each.
		factory.placeTroopActionPrefab = EngineLoop.MakePrefab (Add ("PlaceTroopAction", typeof(PlaceTroopAction)));
		factory.attackActionPrefab = EngineLoop.MakePrefab (Add ("AttackAction", typeof(AttackAction)));
		factory.moveTroopActionPrefab = EngineLoop.MakePrefab (Add ("MoveTroopAction", typeof(MoveTroopAction)));

		// The player tools, disabled until GameViewController activates the one of the phase.
		GameObject tools = Add ("PlayerTools");
		// Each tool gets its own child of PlayerTools, named after its type. The cast to Behaviour
		// is needed because AddComponent(Type) returns Component, and enabled is a member of
		// Behaviour.
		foreach (Type tool in new[] { typeof(PlaceTroopTool), typeof(ContinentReinforcementTool), typeof(AttackNationTool),
			typeof(MoveTroopTool), typeof(FortifyTroopTool), typeof(CardsTool), typeof(MessageTool) })
			((Behaviour)Node (tools, tool.Name).AddComponent (tool)).enabled = false;

		// GameViewController and GameInputViewController share one object, so either can reach the
		// other through GetComponent.
		GameObject gvcGo = Add ("GameViewController", typeof(GameViewController), typeof(GameInputViewController));
		var gvc = gvcGo.GetComponent<GameViewController> ();
		gvc.game = game;
		gvc.mapParent = map.transform;
		// The same rate of 5 troops per second is set for adding and for subtracting.
		gvc.troopsAddedPerSecond = 5;
		gvc.troopsSubtractedPerSecond = 5;
		gvc.explosion = EngineLoop.MakePrefab (Add ("Explosion", typeof(Explosion)));

		// The builders that follow all hang their objects on this canvas, and their order matters
		// only where one reads a gvc field that another sets.
		GameObject canvas = Add ("Canvas");
		BuildStatusBar (canvas, gvc);
		BuildPhasePanels (canvas, gvc);
		BuildObjectivePanels (canvas, gvc);
		BuildBanners (canvas, gvc, pinchZoom);
		BuildCardViews (canvas, gvc);
		BuildDiceDeck (canvas, gvc);
		BuildGameOver (canvas, gvc, map);
		BuildMenu (canvas, gvc);
		BuildAlerts (canvas);

		// The country names layer starts hidden; the CountryNamesButton calls
		// gvc.ShowCountryNames.
		GameObject countryNames = Node (canvas, "CountryNames", false);
		countryNames.AddComponent<CountryNameLayerTouch> ();
		gvc.countryNames = countryNames;
		Press (canvas, "CountryNamesButton", gvc.ShowCountryNames);

		// This must come after BuildPhasePanels: BuildGuiSets copies gvc's panel and widget fields
		// into the GUIController's new set, and before that they would still be null.
		BuildGuiSets (canvas, gvc, Add<GUIController> ());

		GameObject upsell = Add ("InGameUpselling", typeof(InGameUpsellingController));
		var upselling = upsell.GetComponent<InGameUpsellingController> ();
		// The popup starts hidden. Its buttons buy "premium" through purchase or simply hide it
		// again.
		upselling.upselling = Node (upsell, "upselling", false);
		upselling.Price = Label (upselling.upselling, "Price");
		Press (upselling.upselling, "BuyPremium", () => upselling.purchase ("premium"));
		Press (upselling.upselling, "CloseUpselling", () => upselling.upselling.SetActive (false));
		// A second hidden popup with a title and a message, closed by its own button.
		upselling.FailSuccessPopUP = Node (upsell, "FailSuccessPopUP", false);
		upselling.Title = Label (upselling.FailSuccessPopUP, "Title");
		upselling.Message = Label (upselling.FailSuccessPopUP, "Message");
		Press (upselling.FailSuccessPopUP, "CloseFailSuccess", () => upselling.FailSuccessPopUP.SetActive (false));
	}

	/// <summary>The nations (sprite, tank sprite as first child, troop label) and continents of map.json.</summary>
	static Map BuildMap ()
	{
		// The whole map.json is read before any object is created, so a read or parse error leaves
		// no partial Map behind.
		MapData data = ReadMap ();
		GameObject mapGo = Add ("Map", typeof(Map));
		var map = mapGo.GetComponent<Map> ();
		map.initialReinforcementCount = data.initialReinforcementCount;
		map.minRoundReinforcementCount = data.minRoundReinforcementCount;

		// Indexed by nation id, not by order in the file. With three nations whose ids are 0, 1
		// and 3, writing nations[3] throws; with ids 0, 1 and 1, the second nation 1 replaces the
		// first and slot 2 stays null.
		var nations = new Nation[data.nations.Length];
		foreach (NationData n in data.nations) {
			// Nations are named after their localization key; Commands.Tap accepts that name, the
			// id or the key.
			GameObject go = Node (mapGo, n.localizationKey);
			go.AddComponent<SpriteRenderer> ();
			// The tank is created before the troop label, so it is the nation's first child, and
			// the troop label is its second.
			Child<SpriteRenderer> (go, "Tank");
			// Every troop label starts at "1" until the game updates it.
			Child<TextMesh> (go, "Troops").text = "1";
			Nation nation = go.AddComponent<Nation> ();
			nation.nationId = n.id;
			nation.localizationKey = n.localizationKey;
			// Parsing happens once per nation; an unknown card type name stops the build at that
			// nation.
			nation.cardType = (CardType)Enum.Parse (typeof(CardType), n.cardType);
			nations [n.id] = nation;
		}
		// This second pass runs only after every nation exists. Resolving neighbours in the first
		// pass would find null in the slots for ids not yet read.
		foreach (NationData n in data.nations)
			nations [n.id].connections = n.neighbours.Select (id => nations [id]).ToList ();

		map.continents = data.continents.Select (c => {
			// Each continent becomes a child of the Map object, named after its localization key.
			Continent continent = Child<Continent> (mapGo, c.localizationKey);
			continent.contName = (contName)Enum.Parse (typeof(contName), c.contName);
			continent.value = c.value;
			continent.localizationKey = c.localizationKey;
			// Membership comes from string equality between each nation's continent and this
			// continent's contName. Members keep the order they have in map.json's nation list.
			continent.nations = data.nations.Where (n => n.continent == c.contName).Select (n => nations [n.id]).ToList ();
			return continent;
		}).ToArray ();
		// map.nations is the same id-indexed array, so map.nations[k] is the nation with id k.
		map.nations = nations;
		// Islands are resolved by id, in the file's order.
		map.islands = data.islands.Select (id => nations [id]).ToArray ();
		return map;
	}

	/// <summary>The status button (end of phase), the cards and objective buttons, the timers.</summary>
	static void BuildStatusBar (GameObject canvas, GameViewController gvc)
	{
		// The status button ends the phase, and its label is a child of the button itself.
		gvc.StatusButton = Press (canvas, "StatusButton", gvc.EndPhase);
		gvc.StatusLabel = Label (gvc.StatusButton.gameObject, "StatusLabel");
		// An empty object used only for its transform, as a position for the status button.
		gvc.iPadStatusButtonPosition = Node (canvas, "iPadStatusButtonPosition").transform;
		gvc.cardsButton = Press (canvas, "CardsButton", gvc.ShowCards);
		// A second, hidden way into the same gvc.ShowCards that cardsButton opens.
		gvc.CardExchangeButton = Press (canvas, "CardExchangeButton", gvc.ShowCards, false).gameObject;
		// The offline timer and the timer both start hidden; only the timer has its own text and
		// image.
		gvc.timerOfflineObj = Node (canvas, "TimerOffline", false);
		gvc.timerObj = Node (canvas, "Timer", false);
		gvc.timerText = Label (gvc.timerObj, "TimerText");
		gvc.timerImg = Child<Image> (gvc.timerObj, "TimerImage");
		gvc.SlideBannerContainer = Node (canvas, "SlideBannerContainer");
		// The player-change banner is built as a root object and handed over only as a prefab;
		// SlideBannerContainer is a separate object left on the canvas.
		GameObject slide = Add ("SlideBannerPlayerChange", typeof(SlideBannerPlayerChange));
		var banner = slide.GetComponent<SlideBannerPlayerChange> ();
		banner.circle = Child<Image> (slide, "circle");
		banner.name = Label (slide, "name");
		gvc.SlideBannerPlayerChangeObj = EngineLoop.MakePrefab (slide);

		// The conquest banner starts hidden. Its image is a separate hidden object on the canvas,
		// not a child of the banner, so the two can be shown apart.
		gvc.conquistedCountryBanner = Node (canvas, "ConquistedCountryBanner", false);
		gvc.colorCircleConquistedBanner = Child<Image> (gvc.conquistedCountryBanner, "ColorCircle");
		gvc.textConquistedCountryBanner = Label (gvc.conquistedCountryBanner, "ConquistedCountryText");
		gvc.imageConquistedCountryBanner = Child<Image> (canvas, "ConquistedCountryImage", false).gameObject;

		// The reconnect panel starts hidden; its button calls gvc.QuitReconnecting.
		gvc.reconnectPanel = Node (canvas, "ReconnectPanel", false);
		gvc.reconnectLabel = Label (gvc.reconnectPanel, "ReconnectLabel");
		Press (gvc.reconnectPanel, "QuitReconnecting", gvc.QuitReconnecting);
	}

	/// <summary>The placement (incorporacion), attack (ataque) and regroup (reagrupe) panels of the
	/// new GUI, the ones GameViewController points at, with the popups they open.</summary>
	static void BuildPhasePanels (GameObject canvas, GameViewController gvc)
	{
		// All three phase panels start hidden.
		gvc.incorporacion = Node (canvas, "Incorporacion", false);
		gvc.countryBanner = Child<Image> (gvc.incorporacion, "CountryBanner");
		gvc.AddToCountry = Label (gvc.countryBanner.gameObject, "AddToCountry");
		gvc.currentPlayerSelectedNationTroopsToAdd = Label (gvc.countryBanner.gameObject, "SelectedNationTroops");
		gvc.continentBanner = Child<Image> (gvc.incorporacion, "ContinentBanner", false);
		gvc.continentBannerText = Label (gvc.continentBanner.gameObject, "ContinentBannerText");
		// Placement and regroup, in both GUI sets, share the same gvc.AddTroop, SubtractTroop and
		// Ok handlers.
		gvc.Plus = Press (gvc.incorporacion, "Plus", gvc.AddTroop);
		gvc.Minus = Press (gvc.incorporacion, "Minus", gvc.SubtractTroop);
		gvc.AvailableUnits = Label (gvc.incorporacion, "AvailableUnits");
		// The Ok button starts hidden inside an already hidden panel.
		gvc.okButton = Press (gvc.incorporacion, "Ok", gvc.Ok, false).gameObject;
		// With the default count this is a one-element array holding "PlayerColor0".
		gvc.currentPlayerAddTroopImages = Images (gvc.incorporacion, "PlayerColor");

		gvc.ataque = Node (canvas, "Ataque", false);
		// The attacking side's widgets sit under AttackFrom, which is active. AttackTo starts
		// hidden inside the panel.
		gvc.AttackFromCountryGO = Node (gvc.ataque, "AttackFrom");
		gvc.AttackFromCountry = Label (gvc.AttackFromCountryGO, "AttackFromCountry");
		gvc.AttackFromCountryTroops = Label (gvc.AttackFromCountryGO, "AttackFromCountryTroops");
		gvc.AttackFromCountryColorImgs = Images (gvc.AttackFromCountryGO, "AttackFromColor");
		gvc.AttackToCountryGO = Node (gvc.ataque, "AttackTo", false);
		gvc.AttackToCountry = Label (gvc.AttackToCountryGO, "AttackToCountry");
		gvc.AttackToCountryTroops = Label (gvc.AttackToCountryGO, "AttackToCountryTroops");
		gvc.AttackToCountryRing = Child<Image> (gvc.AttackToCountryGO, "AttackToRing");
		gvc.AttackToCountryColorImgs = Images (gvc.AttackToCountryGO, "AttackToColor");
		gvc.attackButton = Press (gvc.ataque, "AttackButton", gvc.doAction, false);
		gvc.attackButtonText = Label (gvc.attackButton.gameObject, "AttackButtonText");
		// The cancel button sits on the canvas, not inside Ataque, so its visibility does not
		// depend on the attack panel's.
		gvc.cancelButton = Press (canvas, "CancelButton", gvc.onCancel, false);

		gvc.ataquePopUp = Node (canvas, "AtaquePopUp", false);
		// The listeners run in the order they were added: gvc.EndPhase first, then the popup is
		// hidden.
		Press (gvc.ataquePopUp, "EndAttackAnyway", gvc.EndPhase).onClick.AddListener (() => gvc.ataquePopUp.SetActive (false));
		Press (gvc.ataquePopUp, "KeepAttacking", gvc.AttackPopUpCancelled);

		gvc.reagrupe = Node (canvas, "Reagrupe", false);
		gvc.RegroupFromCountryGO = Node (gvc.reagrupe, "RegroupFrom");
		gvc.RegroupFromCountry = Label (gvc.RegroupFromCountryGO, "RegroupFromCountry");
		gvc.RegroupFromCountryTroops = Label (gvc.RegroupFromCountryGO, "RegroupFromCountryTroops");
		gvc.RegroupFromCountryColorImgs = Images (gvc.RegroupFromCountryGO, "RegroupFromColor");
		gvc.RegroupToCountryGO = Node (gvc.reagrupe, "RegroupTo", false);
		gvc.RegroupToCountry = Label (gvc.RegroupToCountryGO, "RegroupToCountry");
		gvc.RegroupToCountryTroops = Label (gvc.RegroupToCountryGO, "RegroupToCountryTroops");
		gvc.RegroupToCountryRing = Child<Image> (gvc.RegroupToCountryGO, "RegroupToRing");
		gvc.RegroupToCountryColorImgs = Images (gvc.RegroupToCountryGO, "RegroupToColor");
		// Two connector images, RegroupConector0 and RegroupConector1.
		gvc.RegroupConectors = Images (gvc.reagrupe, "RegroupConector", 2);
		gvc.RegroupAvailableUnits = Label (gvc.reagrupe, "RegroupAvailableUnits");
		gvc.RegroupPlus = Press (gvc.reagrupe, "RegroupPlus", gvc.AddTroop);
		gvc.RegroupMinus = Press (gvc.reagrupe, "RegroupMinus", gvc.SubtractTroop);
		gvc.RegroupOk = Press (gvc.reagrupe, "RegroupOk", gvc.Ok, false).gameObject;

		gvc.reagrupePopUp = Node (canvas, "ReagrupePopUp", false);
		gvc.RegroupPopUpContinentText = Label (gvc.reagrupePopUp, "ContinentText");
		Press (gvc.reagrupePopUp, "CloseReagrupePopUp", () => gvc.reagrupePopUp.SetActive (false));
	}

	/// <summary>The second set of placement/attack/regroup widgets (the old GUI) GUIController can
	/// switch to; its new set is the one GameViewController starts with.</summary>
	static void BuildGuiSets (GameObject canvas, GameViewController gvc, GUIController gui)
	{
		// The new set is not built again: every New field refers to the very object gvc already
		// holds, so a change made through either reference shows in both.
		gui.incorporacionNew = gvc.incorporacion;
		gui.AddToCountryNew = gvc.AddToCountry;
		gui.PlusNew = gvc.Plus;
		gui.MinusNew = gvc.Minus;
		gui.AvailableUnitsNew = gvc.AvailableUnits;
		gui.okButtonNew = gvc.okButton;
		gui.incorporacionNewImages = gvc.currentPlayerAddTroopImages;
		gui.ataqueNew = gvc.ataque;
		gui.AttackFromCountryNew = gvc.AttackFromCountry;
		gui.AttackFromCountryTroopsNew = gvc.AttackFromCountryTroops;
		gui.AttackFromCountryColorImgsNew = gvc.AttackFromCountryColorImgs;
		gui.AttackToCountryGONew = gvc.AttackToCountryGO;
		gui.AttackToCountryNew = gvc.AttackToCountry;
		gui.AttackToCountryTroopsNew = gvc.AttackToCountryTroops;
		gui.AttackToCountryRingNew = gvc.AttackToCountryRing;
		gui.AttackToCountryColorImgsNew = gvc.AttackToCountryColorImgs;
		gui.attackButtonNew = gvc.attackButton;
		gui.reagrupeNew = gvc.reagrupe;
		gui.RegroupAvailableUnitsNew = gvc.RegroupAvailableUnits;
		gui.RegroupPlusNew = gvc.RegroupPlus;
		gui.RegroupMinusNew = gvc.RegroupMinus;
		gui.RegroupOkNew = gvc.RegroupOk;
		gui.RegroupToCountryNew = gvc.RegroupToCountry;
		gui.RegroupToCountryTroopsNew = gvc.RegroupToCountryTroops;
		gui.RegroupToCountryColorImgsNew = gvc.RegroupToCountryColorImgs;
		gui.RegroupToCountryGONew = gvc.RegroupToCountryGO;

		// The old set is built fresh, hidden, and wired to the same gvc handlers as the new set.
		// Unlike the new set, its placement panel has no country banner.
		gui.incorporacionOld = Node (canvas, "IncorporacionOld", false);
		gui.AddToCountryOld = Label (gui.incorporacionOld, "AddToCountry");
		gui.PlusOld = Press (gui.incorporacionOld, "Plus", gvc.AddTroop);
		gui.MinusOld = Press (gui.incorporacionOld, "Minus", gvc.SubtractTroop);
		gui.AvailableUnitsOld = Label (gui.incorporacionOld, "AvailableUnits");
		gui.okButtonOld = Press (gui.incorporacionOld, "Ok", gvc.Ok, false).gameObject;
		gui.incorporacionOldImages = Images (gui.incorporacionOld, "PlayerColor");

		gui.ataqueOld = Node (canvas, "AtaqueOld", false);
		// In the old attack panel the attacking country's labels sit directly under AtaqueOld,
		// with no AttackFrom object between them.
		gui.AttackFromCountryOld = Label (gui.ataqueOld, "AttackFromCountry");
		gui.AttackFromCountryTroopsOld = Label (gui.ataqueOld, "AttackFromCountryTroops");
		gui.AttackFromCountryColorImgsOld = Images (gui.ataqueOld, "AttackFromColor");
		gui.AttackToCountryGOOld = Node (gui.ataqueOld, "AttackTo", false);
		gui.AttackToCountryOld = Label (gui.AttackToCountryGOOld, "AttackToCountry");
		gui.AttackToCountryTroopsOld = Label (gui.AttackToCountryGOOld, "AttackToCountryTroops");
		gui.AttackToCountryRingOld = Child<Image> (gui.AttackToCountryGOOld, "AttackToRing");
		gui.AttackToCountryColorImgsOld = Images (gui.AttackToCountryGOOld, "AttackToColor");
		gui.attackButtonOld = Press (gui.ataqueOld, "AttackButton", gvc.doAction, false);

		// The old regroup panel builds only the RegroupTo side; it has no RegroupFrom widgets and
		// no connectors.
		gui.reagrupeOld = Node (canvas, "ReagrupeOld", false);
		gui.RegroupAvailableUnitsOld = Label (gui.reagrupeOld, "RegroupAvailableUnits");
		gui.RegroupPlusOld = Press (gui.reagrupeOld, "RegroupPlus", gvc.AddTroop);
		gui.RegroupMinusOld = Press (gui.reagrupeOld, "RegroupMinus", gvc.SubtractTroop);
		gui.RegroupOkOld = Press (gui.reagrupeOld, "RegroupOk", gvc.Ok, false).gameObject;
		gui.RegroupToCountryGOOld = Node (gui.reagrupeOld, "RegroupTo", false);
		gui.RegroupToCountryOld = Label (gui.RegroupToCountryGOOld, "RegroupToCountry");
		gui.RegroupToCountryTroopsOld = Label (gui.RegroupToCountryGOOld, "RegroupToCountryTroops");
		gui.RegroupToCountryColorImgsOld = Images (gui.RegroupToCountryGOOld, "RegroupToColor");
	}

	/// <summary>The objective banner and panel, and the exit panels.</summary>
	static void BuildObjectivePanels (GameObject canvas, GameViewController gvc)
	{
		// The banner and the panel it opens both start hidden; the close button only hides the
		// panel.
		gvc.SecretObjectiveBanner = Node (canvas, "SecretObjectiveBanner", false);
		gvc.secretObjectiveButton = Press (gvc.SecretObjectiveBanner, "SecretObjectiveButton", gvc.ShowObjective);
		gvc.SecretObjectivePanel = Node (canvas, "SecretObjectivePanel", false);
		gvc.objectiveIcon = Child<Image> (gvc.SecretObjectivePanel, "ObjectiveIcon");
		gvc.objectiveDescription = Label (gvc.SecretObjectivePanel, "ObjectiveDescription");
		gvc.commonObjectiveText = Label (gvc.SecretObjectivePanel, "CommonObjectiveText");
		Press (gvc.SecretObjectivePanel, "CloseObjective", () => gvc.SecretObjectivePanel.SetActive (false));

		gvc.NewGUIPopUp = Node (canvas, "NewGUIPopUp", false);
		gvc.dontShowNewGUIPopUpToggle = Child<Toggle> (gvc.NewGUIPopUp, "DontShowAgain");
		// The toggle's value is dropped; DontShowAgainGUIPopUp takes no parameter.
		gvc.dontShowNewGUIPopUpToggle.onValueChanged.AddListener (on => gvc.DontShowAgainGUIPopUp ());
		Press (gvc.NewGUIPopUp, "CloseNewGUIPopUp", () => gvc.NewGUIPopUp.SetActive (false));
	}

	/// <summary>The players banner, the turn order panel, the top and mini banners, the turn change
	/// popup, with their PlayerInBanner prefabs.</summary>
	static void BuildBanners (GameObject canvas, GameViewController gvc, PinchZoom pinchZoom)
	{
		// The players banner is active from the start; each player's row comes from the
		// PlayerInBanner prefab made just below.
		PlayersBanner banner = Child<PlayersBanner> (canvas, "PlayersBanner");
		banner.PlayersContainer = Node (banner.gameObject, "PlayersContainer");
		banner.playerInBannerPrefab = PlayerInBannerPrefab ("PlayerInBanner");
		banner.displayButton = Press (banner.gameObject, "DisplayButton", banner.click).gameObject;
		gvc.playersBanner = banner;

		GameObject orderGo = Node (canvas, "NewPlayersTurnOrder");
		// The Animator is added before NewPlayersTurnOrder, so it is already on the object when
		// that component is added.
		orderGo.AddComponent<Animator> ();
		var order = orderGo.AddComponent<NewPlayersTurnOrder> ();
		order.playerDataPrefab = PlayerInBannerPrefab ("PlayerTurnOrderCell");
		order.panel = Node (orderGo, "Panel");
		order.panelAnimationStartPosition = Node (orderGo, "PanelAnimationStartPosition").transform;
		order.newRoundText = Label (order.panel, "NewRoundText");
		order.playersContainer = Node (order.panel, "PlayersContainer").transform;
		order.showOrderPanelButton = Press (orderGo, "ShowOrderPanel", order.ShowOrderPanel);
		order.hideOrderPanelButton = Press (orderGo, "HideOrderPanel", order.HideOrderPanel);
		gvc.newPlayersTurnOrder = order;

		GameObject topGo = Node (canvas, "InGameTopBanner");
		var top = topGo.AddComponent<InGameTopBanner> ();
		// The top banner gets its own new Animator, separate from the turn order panel's.
		top.animator = topGo.AddComponent<Animator> ();
		top.pinchZoom = pinchZoom;
		top.playerOrder = order;
		// Both buttons call ShowHideBanner, with false to hide the banner and true to show it.
		top.hideButton = Press (topGo, "HideBanner", () => top.ShowHideBanner (false)).gameObject;
		top.showButton = Press (topGo, "ShowBanner", () => top.ShowHideBanner (true)).gameObject;

		InGameMiniBanner mini = Child<InGameMiniBanner> (canvas, "InGameMiniBanner");
		// Unlike the banner rows, the mini banner's cell is a live child of the mini banner, not a
		// prefab.
		mini.bannerPlayer = PlayerInBanner (mini.gameObject, "BannerPlayer");
		gvc.miniBanner = mini;

		TurnChange turnChange = Child<TurnChange> (canvas, "TurnChange");
		// The turn change popup starts hidden; CloseTurnChange calls CloseEarly.
		turnChange.panel = Node (turnChange.gameObject, "Panel", false);
		turnChange.playerName = Label (turnChange.panel, "PlayerName");
		turnChange.InnerCircle = Child<Image> (turnChange.panel, "InnerCircle");
		Press (turnChange.panel, "CloseTurnChange", turnChange.CloseEarly);
		gvc.turnChange = turnChange;
	}

	/// <summary>
	/// Builds one banner cell. The Dead mark and the divider start hidden, and the rest of its
	/// images and labels start visible.
	/// </summary>
	static PlayerInBanner PlayerInBanner (GameObject parent, string name)
	{
		PlayerInBanner cell = Child<PlayerInBanner> (parent, name);
		cell.Circle = Child<Image> (cell.gameObject, "Circle");
		cell.ring = Child<Image> (cell.gameObject, "Ring");
		cell.positionText = Label (cell.gameObject, "Position");
		cell.playerName = Label (cell.gameObject, "PlayerName");
		cell.playerStatus = Label (cell.gameObject, "PlayerStatus");
		cell.Dead = Node (cell.gameObject, "Dead", false);
		cell.divider = Node (cell.gameObject, "Divider", false);
		return cell;
	}

	static GameObject PlayerInBannerPrefab (string name)
	{
		// A null parent makes the cell a root object before it becomes a prefab.
		return EngineLoop.MakePrefab (PlayerInBanner (null, name).gameObject);
	}

	/// <summary>The player's cards (CardsViewController with its UI_Card prefab) and the card
	/// received at the end of a turn (SingleCardViewController).</summary>
	static void BuildCardViews (GameObject canvas, GameViewController gvc)
	{
		// The cards panel and its no-cards note start hidden; the cards themselves go into
		// CardsContainer.
		CardsViewController cards = Child<CardsViewController> (canvas, "CardsViewController");
		cards.cardsPanel = Node (cards.gameObject, "CardsPanel", false);
		cards.NoCards = Node (cards.cardsPanel, "NoCards", false);
		Localized (cards.NoCards, "NoCardsText", "NoCards");
		cards.cardsContainer = Node (cards.cardsPanel, "CardsContainer");
		cards.ExchangeButton = Press (cards.cardsPanel, "ExchangeButton", cards.UseCard);
		// Label has no active parameter, so the info text is hidden just after it is created.
		cards.infoText = Label (cards.cardsPanel, "InfoText").gameObject;
		cards.infoText.SetActive (false);
		cards.back = Press (cards.cardsPanel, "Back", cards.Close);
		cards.gvc = gvc;
		// Troops given for the first, second and third exchange, then this many more each time.
		cards.firstExchange = 4;
		cards.secondExchange = 7;
		cards.thirdExchange = 10;
		cards.exchangesAfter3 = 5;
		// Every card is one root object carrying its Image, UI_Card and Button, and a click calls
		// UI_Card.OnClick.
		GameObject card = Add ("UI_Card", typeof(Image), typeof(UI_Card), typeof(Button));
		var ui = card.GetComponent<UI_Card> ();
		card.GetComponent<Button> ().onClick.AddListener (ui.OnClick);
		ui.countryName = Label (card, "CountryName");
		ui.icon = Child<Image> (card, "Icon");
		ui.upperFill = Child<LayoutElement> (card, "UpperFill");
		cards.cardPrefab = EngineLoop.MakePrefab (card);
		gvc.cardsViewController = cards;

		// The single card panel starts hidden; its close button calls Close.
		SingleCardViewController single = Child<SingleCardViewController> (canvas, "SingleCardViewController");
		single.singleCardPanel = Node (single.gameObject, "SingleCardPanel", false);
		single.icon = Child<Image> (single.singleCardPanel, "Icon");
		single.NationName = Label (single.singleCardPanel, "NationName");
		single.info = Label (single.singleCardPanel, "Info");
		Press (single.singleCardPanel, "CloseSingleCard", single.Close);
	}

	/// <summary>The dice shown during an attack, with one prefab per die face.</summary>
	static void BuildDiceDeck (GameObject canvas, GameViewController gvc)
	{
		// The dice deck starts hidden. It has an attacking side and a defending side, each with
		// labels, tint images and a dice container.
		DiceDeckViewController dice = Child<DiceDeckViewController> (canvas, "DiceDeck", false);
		dice.attackPlayer = Label (dice.gameObject, "AttackPlayer");
		dice.attackNation = Label (dice.gameObject, "AttackNation");
		dice.attackNationTroops = Label (dice.gameObject, "AttackNationTroops");
		dice.attTintImages = Images (dice.gameObject, "AttackTint");
		dice.attackingDiceContainer = Node (dice.gameObject, "AttackingDice");
		dice.defPlayer = Label (dice.gameObject, "DefPlayer");
		dice.defNation = Label (dice.gameObject, "DefNation");
		dice.defNationTroops = Label (dice.gameObject, "DefNationTroops");
		dice.defTintImages = Images (dice.gameObject, "DefTint");
		dice.defendingDiceContainer = Node (dice.gameObject, "DefendingDice");
		// The faces are made in order 1 to 6, so faces[0] is Dice1 and is stored in dice1. Each
		// face prefab is a bare Image.
		GameObject[] faces = Enumerable.Range (1, 6).Select (i => EngineLoop.MakePrefab (Add ("Dice" + i, typeof(Image)))).ToArray ();
		dice.dice1 = faces [0];
		dice.dice2 = faces [1];
		dice.dice3 = faces [2];
		dice.dice4 = faces [3];
		dice.dice5 = faces [4];
		dice.dice6 = faces [5];
		gvc.diceDeckViewController = dice;
	}

	/// <summary>The game over screen with its GameOverCell prefab and the objective and stats panel.</summary>
	static void BuildGameOver (GameObject canvas, GameViewController gvc, Map map)
	{
		// The game over screen starts hidden, while its main panel and content inside it are
		// active.
		GameOverViewController over = Child<GameOverViewController> (canvas, "GameOver", false);
		over.mainPanel = Node (over.gameObject, "MainPanel");
		over.Content = Node (over.mainPanel, "Content");
		over.imagesToTint = Images (over.mainPanel, "Tint");
		over.points = Label (over.mainPanel, "Points");
		over.Ranking_Text = Label (over.mainPanel, "Ranking");
		over.playerPointBox = Node (over.mainPanel, "PlayerPointBox");
		over.AchievementContainer = Node (over.mainPanel, "AchievementContainer");
		// A one-element array, so the achievement container is the only object this list covers.
		over.disableIfNoAchievements = new[] { over.AchievementContainer };
		var earned = over.AchievementContainer.AddComponent<GameOverAchievementPanel> ();
		earned.container = Node (over.AchievementContainer, "Icons");
		earned.AchievementIconDescription = EngineLoop.MakePrefab (Add ("AchievementIconDescription", typeof(AchievementDescription)));
		// The Achievements button calls earned.Init; the description prefab goes to the same
		// GameOverAchievementPanel.
		Press (over.AchievementContainer, "Achievements", earned.Init);
		over.mapa = map;
		// Continue and BackToLobby both call Close, with false and true.
		Press (over.mainPanel, "Continue", () => over.Close (false));
		Press (over.mainPanel, "BackToLobby", () => over.Close (true));
		Press (over.mainPanel, "ShowMap", over.HideGameOverController);
		// This button lives on the canvas rather than inside the hidden GameOver, so it can be
		// shown while the game over screen is hidden.
		over.ShowMapButton = Press (canvas, "ShowGameOver", over.ShowGameOverController, false).gameObject;

		// A click on a game over cell calls its ShowObjectiveAndStats.
		GameObject cell = Add ("GameOverCell", typeof(GameOverCell), typeof(Button));
		var goc = cell.GetComponent<GameOverCell> ();
		cell.GetComponent<Button> ().onClick.AddListener (goc.ShowObjectiveAndStats);
		goc.position = Label (cell, "Position");
		goc.playerNameLabel = Label (cell, "PlayerName");
		goc.Ranking = Label (cell, "Ranking");
		goc.PositionHolder = Child<Image> (cell, "PositionHolder");
		goc.PlayerAvatar = Child<Image> (cell, "PlayerAvatar");
		goc.NameBG = Child<Image> (cell, "NameBG");
		goc.circleBG = Child<Image> (cell, "CircleBG");
		over.PlayerCellPrefab = EngineLoop.MakePrefab (cell);

		// The objectives and stats panel is a hidden child of GameOver; it is stored in over.oas.
		ObjectiveAndStats oas = Child<ObjectiveAndStats> (over.gameObject, "ObjectiveAndStats", false);
		oas.NationsWon = Label (oas.gameObject, "NationsWon");
		oas.NationsLost = Label (oas.gameObject, "NationsLost");
		oas.TroopsKilled = Label (oas.gameObject, "TroopsKilled");
		oas.TroopsLost = Label (oas.gameObject, "TroopsLost");
		oas.icon = Child<Image> (oas.gameObject, "Icon");
		oas.Objective = Label (oas.gameObject, "Objective");
		Press (oas.gameObject, "CloseObjectiveAndStats", () => oas.gameObject.SetActive (false));
		over.oas = oas;
		gvc.gameOverViewController = over;
	}

	/// <summary>The in-game menu (opened by Escape): its buttons, the exit panels, the options
	/// (volumes, dice, GUI), the rules and the tutorial.</summary>
	static void BuildMenu (GameObject canvas, GameViewController gvc)
	{
		// The menu starts hidden, and gvc and the menu hold references to each other.
		InGameMenuViewController menu = Child<InGameMenuViewController> (canvas, "InGameMenu", false);
		menu.gameViewController = gvc;
		gvc.igmvc = menu;
		menu.panel = Node (menu.gameObject, "Panel");
		menu.menuPanel = Node (menu.panel, "MenuPanel");
		menu.ExitPanel = Node (menu.panel, "ExitPanel", false);
		gvc.ExitPanel = menu.ExitPanel;
		// ExitPanel is the panel counted as selected before any panel has been shown.
		menu.currentSelectedPanel = menu.ExitPanel;
		gvc.ExitSavePanel = Node (menu.panel, "ExitSavePanel", false);
		GameObject options = Node (menu.panel, "OptionsPanel", false);
		GameObject rulesGo = Node (menu.panel, "RulesPanel", false);
		GameObject tutorialGo = Node (menu.panel, "Tutorial", false);

		Press (menu.menuPanel, "Resume", menu.Close);
		// Each menu button passes its own panel to showPanel; the panels are captured locals
		// created above.
		Press (menu.menuPanel, "Options", () => menu.showPanel (options));
		Press (menu.menuPanel, "Rules", () => menu.showPanel (rulesGo));
		Press (menu.menuPanel, "Tutorial", () => menu.showPanel (tutorialGo));
		Press (menu.menuPanel, "Exit", () => menu.showPanel (menu.ExitPanel));
		Press (menu.ExitPanel, "Quit", gvc.Quit);
		Press (menu.ExitPanel, "BackToMenu", menu.BackToMenu);
		Press (gvc.ExitSavePanel, "QuitSaving", gvc.QuitSaving);
		Press (gvc.ExitSavePanel, "QuitWithoutSaving", gvc.QuitWithoutSaving);

		Volumes (options);
		gvc.showDiceToggle = Child<Toggle> (options, "ShowDice");
		// isOn is set before the listener is added, so any change event from this assignment
		// reaches no handler.
		gvc.showDiceToggle.isOn = true;
		gvc.showDiceToggle.onValueChanged.AddListener (on => gvc.ChangeDiceAnimation ());
		gvc.showNewGUIToggle = Child<Toggle> (options, "ShowNewGUI");
		// Same order as the dice toggle: the value is set first, then the listener that calls
		// ChangeNewGui is added.
		gvc.showNewGUIToggle.isOn = true;
		gvc.showNewGUIToggle.onValueChanged.AddListener (on => gvc.ChangeNewGui ());
		Press (options, "BackFromOptions", menu.BackToMenu);

		Rules rules = rulesGo.AddComponent<Rules> ();
		rules.igmvc = menu;
		rules.main = Node (rulesGo, "Main");
		rules.scroll = Child<ScrollRect> (rulesGo, "Scroll");
		rules.Scrollbar = Node (rulesGo, "Scrollbar", false);
		// Accept is the only rules button that starts visible; Back and AcceptScroll start hidden.
		rules.acceptButton = Press (rulesGo, "Accept", rules.Accept).gameObject;
		rules.backButton = Press (rulesGo, "Back", rules.Back, false).gameObject;
		rules.acceptScrollButton = Press (rulesGo, "AcceptScroll", rules.Accept, false).gameObject;
		foreach (string section in new[] { "Placing", "Attacking", "Regrouping", "Cards", "Objectives" }) {
			// page is declared inside the loop body, so each section's button captures its own
			// page rather than the last one.
			GameObject page = Node (rules.scroll.gameObject, "Rules" + section, false);
			Press (rules.main, section, () => rules.changePanel (page));
		}

		Tutorial tutorial = tutorialGo.AddComponent<Tutorial> ();
		Child<Image> (tutorialGo, "Background");
		Press (tutorialGo, "CloseTutorial", tutorial.Close);
		// Only page 1 starts active. Page i sits at index i - 1, so the number page i's Next
		// passes to NextTutorial equals the index of the page after it: page 2 passes 2, the index
		// of page 3.
		tutorial.TutorialsPanels = Enumerable.Range (1, 5).Select (i => {
			GameObject page = Node (tutorialGo, "TutorialPage" + i, i == 1);
			int next = i;
			Press (page, "Next", () => tutorial.NextTutorial (next));
			Press (page, "Previous", tutorial.PreviousTutorial);
			return page;
		}).ToArray ();
	}

	/// <summary>The alert popup and the mini alert.</summary>
	static void BuildAlerts (GameObject canvas)
	{
		AlertViewController alert = Child<AlertViewController> (canvas, "AlertViewController");
		// The dark background, the alert and the update popup all start hidden; the
		// AlertViewController object itself is active.
		alert.darkBG = Node (alert.gameObject, "DarkBG", false);
		alert.alertObject = Node (alert.gameObject, "Alert", false);
		alert.label = Label (alert.alertObject, "AlertLabel");
		alert.icon = Child<Image> (alert.alertObject, "Icon");
		alert.victory = Child<Image> (alert.alertObject, "Victory", false);
		// The optional button starts hidden and calls OptionalButtonAction.
		alert.optionalButton = Press (alert.alertObject, "OptionalButton", alert.OptionalButtonAction, false);
		Press (alert.alertObject, "CloseAlert", alert.Close);
		alert.updatePopUp = Node (alert.gameObject, "UpdatePopUp", false);
		alert.updatePopUpText = Label (alert.updatePopUp, "UpdatePopUpText");
		alert.closeButton = Press (alert.updatePopUp, "CloseUpdate", () => alert.updatePopUp.SetActive (false)).gameObject;

		MiniAlertViewController mini = Child<MiniAlertViewController> (canvas, "MiniAlertViewController");
		mini.msg = Label (mini.gameObject, "Message");
		mini.imgBg = Child<Image> (mini.gameObject, "Background");
		// The mini alert gets a velocity of 1 and a duration of 2; units are not stated here.
		mini.velocity = 1f;
		mini.duration = 2f;
	}
}
