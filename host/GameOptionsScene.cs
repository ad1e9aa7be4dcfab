// The "GameOptions" scene (a new offline game): the six seats (OptionsPlayerCell), the game type
// selectors, the turn type and rotation selectors with their locks for players without premium, the
// upsell popup those locks open, and the start and back buttons.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void GameOptions ()
	{
		LeaveRuntimeFieldsNull ();
		// Only the objective selector shows the destruction objectives option.
		EngineLoop.LeaveNull (typeof(GameTypeSelector), "includeDestructionObjetivesToggle", "includeDestructionObjectivesText");
		Managers ();

		GameObject canvas = Add ("Canvas");
		Localized (canvas, "Title", "GameMode");
		var options = Add<OfflineGameOptionsViewController> ();
		options.minPlayerQty = 2;
		options.spinner = Node (canvas, "Spinner", false);

		GameObject upsellGo = Node (canvas, "Upselling");
		var upselling = upsellGo.AddComponent<UpsellingController> ();
		upselling.upselling = Node (upsellGo, "UpsellingPopUp", false);
		upselling.premiumPanel = Node (upselling.upselling, "PremiumPanel");
		upselling.Prices = new[] { Label (upselling.premiumPanel, "Price") };
		Press (upselling.premiumPanel, "BuyPremium", () => upselling.purchase ("premium"));
		Press (upselling.upselling, "Subscriptions", upselling.ShowSubscriptionUpselling);
		Press (upselling.upselling, "CloseUpselling", () => upselling.upselling.SetActive (false));
		upselling.subscriptionPanel = Node (upselling.upselling, "SubscriptionPanel", false);
		upselling.subscriptionUpselling = Node (upsellGo, "SubscriptionUpselling", false);
		Press (upselling.subscriptionUpselling, "BuySubscription", () => upselling.purchase ("subscription_mensual"));
		Press (upselling.subscriptionUpselling, "CloseSubscription", () => upselling.subscriptionUpselling.SetActive (false));
		upselling.alertPopup = Node (upsellGo, "AlertPopUp", false);
		upselling.alertTitle = Label (upselling.alertPopup, "AlertTitle");
		upselling.alertContent = Label (upselling.alertPopup, "AlertContent");
		Press (upselling.alertPopup, "CloseAlert", () => upselling.alertPopup.SetActive (false));
		options.upsellingController = upselling;

		// Six seats, one per colour; seats 3 to 5 are locked without premium.
		GameObject seats = Node (canvas, "Players");
		options.players = Enumerable.Range (0, 6).Select (i => {
			OptionsPlayerCell cell = Child<OptionsPlayerCell> (seats, "Player" + (i + 1));
			cell.position = i;
			cell.mainImg = Child<Image> (cell.gameObject, "MainImage");
			cell.textBackgroundImg = Child<Image> (cell.gameObject, "TextBackground");
			cell.playerName = Child<InputField> (cell.gameObject, "PlayerName");
			cell.playerName.interactable = false;
			cell.hitbox = Press (cell.gameObject, "Hitbox", cell.click).gameObject;
			return cell;
		}).ToArray ();

		// Game type: world domination (2 players or more) or secret objectives.
		GameObject types = Node (canvas, "GameType");
		GameTypeSelector strategic = Child<GameTypeSelector> (types, "WorldDomination");
		GameTypeSelector objective = Child<GameTypeSelector> (types, "SecretObjectives");
		strategic.gameType = GameType.STRATEGIC_GAME_TYPE;
		strategic.enabled = true;
		strategic.minPlayers = 2;
		strategic.otherType = objective;
		objective.gameType = GameType.OBJECTIVE_GAME_TYPE;
		objective.minPlayers = 3;
		objective.otherType = strategic;
		Localized (strategic.gameObject, "Label", "GlobalDom");
		Localized (objective.gameObject, "Label", "SecObj");
		Press (strategic.gameObject, "Select", strategic.SetType);
		Press (objective.gameObject, "Select", objective.SetType);
		options.includeDestructionObjetivesToggle = Child<Toggle> (objective.gameObject, "IncludeDestructionObjectives");
		options.includeDestructionObjetivesToggle.isOn = true;
		options.includeDestructionObjetivesToggle.onValueChanged.AddListener (on => options.ChangeObjectiveDestructionMode ());
		objective.includeDestructionObjetivesToggle = options.includeDestructionObjetivesToggle;
		objective.includeDestructionObjectivesText = Localized (options.includeDestructionObjetivesToggle.gameObject, "Label", "IncludeDestructionObjectives");

		// Turn type: divided (classic) or full (digital); rotation: rotative or fixed.
		GameObject turn = Node (canvas, "TurnType");
		options.classicMode = Child<Scrollbar> (turn, "TurnTypeSelector");
		options.classicMode.value = 1;   // full turns, the type free play is locked to
		Press (turn, "ChangeTurnType", options.OnChangeTurnTypeClick);
		options.dividedText = Localized (turn, "DividedText", "TurnDivided");
		options.dividedImage = Child<Image> (turn, "DividedImage");
		options.fullText = Localized (turn, "FullText", "TurnFull");
		options.fullImage = Child<Image> (turn, "FullImage");
		GameObject rotation = Node (canvas, "RotationType");
		options.rotationMode = Child<Scrollbar> (rotation, "RotationTypeSelector");
		Press (rotation, "ChangeRotationType", options.OnChangeRotationTypeClick);
		options.rotativeText = Localized (rotation, "RotativeText", "RotationRotative");
		options.rotativeImage = Child<Image> (rotation, "RotativeImage");
		options.fixedText = Localized (rotation, "FixedText", "RotationFixed");
		options.fixedImage = Child<Image> (rotation, "FixedImage");

		// The locks shown without premium: on the turn and rotation selectors and on seats 3 to 5.
		options.restrictionButtons = new[] { turn, rotation, options.players [3].gameObject, options.players [4].gameObject, options.players [5].gameObject }
			.Select (parent => Press (parent, "Lock", upselling.ShowUpselling, false)).ToArray ();

		options.StartButton = Press (canvas, "Start", options.StartGame);
		Press (canvas, "Back", options.Back);
	}
}
