/*
 * Walks the local player through placing bonus troops one owned continent at a time. continents[0]
 * is always the current continent, and its value becomes the reinforcement pool while its nations
 * glow. Taps select a nation in that continent, and AddTroop and SubtractTroop move troops between
 * the pool, placedTroops and the nation's on-map label. Ok advances to the next continent.
 * doAction sends one PlaceTroopAction holding every placement made across all continents.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContinentReinforcementTool : LocalPlayerTool {
	protected const string TRANSLATE_EFFECT_KEY = "CONTINENT_REINFORCEMENT_TOOL_TRANSLATE_EFFECT_KEY";
	protected const string WIDEN_EFFECT_KEY = "CONTINENT_REINFORCEMENT_TOOL_WIDEN_EFFECT_KEY";
	protected const string CONTINENT_TRANSLATE_EFFECT_KEY = "CONTINENT_TRANSLANTE_CONTINENT_REINFORCEMENT_TOOL_TRANSLATE_EFFECT_KEY";

	public Nation selectedNation;
	public GameObject selectedNationGlow;

	/// <summary>
	/// Troops added per nation while the tool is active. An entry starts at 0 on the first valid
	/// tap, placements accumulate across continents, and OnDisable clears the dictionary.
	/// </summary>
	private Dictionary<Nation, int> placedTroops;
	/// <summary>
	/// Owned continents still to be handled. Ok removes index 0, which is the current continent.
	/// </summary>
	private List<Continent> continents;

	private void Awake() {
		this.placedTroops = new Dictionary<Nation, int>();
	}

	override public void OnEnable() {
		base.OnEnable();
		this.continents = localPlayer.GetOwnedContinents();
		if (this.continents.Count == 0) {
			Debug.Log("Error, shouldn't happen");
		}
		// The pool is set to the first continent's value, not added to it.
		localPlayer.Reinforcements = this.continents[0].value;
		GlowForContinent(this.continents[0]);
	}

	/// <summary>
	/// Fades each nation to the player's colour over 1s and adds a glow. The highlight call uses
	/// continents[0], which is what both callers pass.
	/// </summary>
	private void GlowForContinent(Continent continent) {
		foreach (Nation nation in continent.nations) {
			ChangeColorEffect colorEffect = new ChangeColorEffect(1f, ColorManager.getColor(localPlayer.colorId), nation.gameObject, null);
			EffectManager.instance.AddEffect(colorEffect);
			Glow.CreateGlowFor(nation, true);
		}
		GameViewController.Instance.AddHighlightReinforcementContinentNation(localPlayer, continents[0]);
	}

	override public void OnTap(Nation nation) {

		// Only an own nation inside the current continent can be selected. Any other tap plays the
		// error sound and opens a popup naming that continent.
		if (nation != null && nation.Owner == localPlayer && nation.continent == continents[0]) {
			if (this.selectedNation != null) {
				// Only one selection glow exists at a time.
				Object.Destroy(this.selectedNationGlow);
			}
			selectedNation = nation;
			selectedNationGlow = Glow.CreateGlowFor(selectedNation);
			if (!placedTroops.ContainsKey(nation)) {
				placedTroops.Add(nation, 0);
			}
			UpdateUserInterface();
		} else {
			AudioManager.instance.PlaySfx("error");
			gameViewController.reagrupePopUp.SetActive(true);
			gameViewController.RegroupPopUpContinentText.text
				= Localization.Instance.Localize(continents[0].localizationKey);
		}
	}

	/// <summary>
	/// The stored count and the pool change only when the count is above 0, but the on-map label is
	/// decremented whenever the nation has an entry. The Minus button is kept non-interactable at 0
	/// by UpdateUserInterface.
	/// </summary>
	override public void SubtractTroop() {
		int nationCurrentTroops;
		if (placedTroops.TryGetValue(selectedNation, out nationCurrentTroops)) {
			if (nationCurrentTroops > 0) {
				placedTroops[selectedNation] = placedTroops[selectedNation] - 1;
				localPlayer.Reinforcements += 1;
				nationCurrentTroops--;
			}
		} else {
			return;
		}
		TextMesh text = this.selectedNation.gameObject.GetComponentInChildren<TextMesh>();
		// The child TextMesh holds the nation's displayed troop count, which is parsed and
		// rewritten; for example, "5" becomes "4".
		text.text = (int.Parse(text.text) - 1).ToString();
		UpdateUserInterface();
	}

	/// <summary>
	/// With a pool of 0 nothing changes. Otherwise one troop moves from the pool to the nation; for
	/// example, a pool of 3 becomes 2 and the label goes from 5 to 6.
	/// </summary>
	override public void AddTroop() {
		if (localPlayer.Reinforcements == 0) {
			return;
		}
		localPlayer.Reinforcements -= 1;
		int nationCurrentTroops;
		if (placedTroops.TryGetValue(selectedNation, out nationCurrentTroops)) {
			placedTroops[selectedNation] = placedTroops[selectedNation] + 1;
			nationCurrentTroops++;
		}
		TextMesh text = this.selectedNation.gameObject.GetComponentInChildren<TextMesh>();
		text.text = (int.Parse(text.text) + 1).ToString();
		UpdateUserInterface();
	}

	/// <summary>
	/// Finishes the current continent. It drops continents[0], loads the next continent's value and
	/// glows if any remain, and clears the selection. Hiding incorporacion before
	/// UpdateUserInterface makes that call replay the slide-in and banner for the new current
	/// continent.
	/// </summary>
	override public void Ok() {
		if (this.selectedNationGlow != null) {
			Destroy(selectedNationGlow);
		}
		this.continents.Remove(this.continents[0]);
		if (this.continents.Count != 0) {
			localPlayer.Reinforcements = this.continents[0].value;
			GlowForContinent(this.continents[0]);
		}
		this.selectedNation = null;
		if (this.selectedNationGlow != null) {
			Destroy(this.selectedNationGlow.gameObject);
		}
		RemoveEffects();
		this.gameViewController.incorporacion.SetActive(false);
		gameViewController.continentBanner.gameObject.SetActive(false);
		this.UpdateUserInterface();
	}

	protected void RemoveEffects() {
		EffectManager.instance.RemoveEffect(TRANSLATE_EFFECT_KEY, true);
		EffectManager.instance.RemoveEffect(WIDEN_EFFECT_KEY, true);
		EffectManager.instance.RemoveEffect(CONTINENT_TRANSLATE_EFFECT_KEY, true);
	}

	/// <summary>
	/// Plus is usable while the pool is above 0. Minus is usable only when the selected nation has
	/// at least one placed troop.
	/// </summary>
	override public void UpdateUserInterface() {
		if (localPlayer.Reinforcements > 0) {
			this.gameViewController.Plus.interactable = true;
		} else {
			this.gameViewController.Plus.interactable = false;
		}
		if (this.selectedNation != null && this.placedTroops.ContainsKey(this.selectedNation)) {
			if (this.placedTroops[this.selectedNation] == 0) {
				this.gameViewController.Minus.interactable = false;
			} else {
				this.gameViewController.Minus.interactable = true;
			}
		} else {
			this.gameViewController.Minus.interactable = false;
		}
		this.gameViewController.StatusButton.gameObject.SetActive(false);
		// Shows the nation's current on-map count, or "-" when no nation is selected.
		this.gameViewController.currentPlayerSelectedNationTroopsToAdd.text =
			this.selectedNation == null ? "-" : this.selectedNation.gameObject.GetComponentInChildren<TextMesh>().text;

		this.gameViewController.StatusLabel.text = Localization.Instance.Localize("FinishPlacingTroops");
		// If the panel is already visible, only the country banner widens to 1115, and only with a
		// selection. Otherwise the panel is shown, the banner is reset to 535 wide, and the panel
		// slides from mirrored negative x, after which the continent banner appears.
		if (this.gameViewController.incorporacion.activeInHierarchy) {
			if (this.selectedNation != null) {
				EffectManager.instance.AddEffect(
					WIDEN_EFFECT_KEY,
					new WidenEffect(1115f, 0.5f, this.gameViewController.countryBanner.GetComponent<RectTransform>(), null));
			}
		} else {

			this.gameViewController.incorporacion.SetActive(true);
			this.gameViewController.countryBanner.GetComponent<RectTransform>().sizeDelta
				= new Vector2(535, this.gameViewController.countryBanner.GetComponent<RectTransform>().sizeDelta.y);
			if (0f < this.gameViewController.incorporacion.transform.position.x)
				this.gameViewController.incorporacion.transform.position
					= new Vector3(-this.gameViewController.incorporacion.transform.position.x,
								  this.gameViewController.incorporacion.transform.position.y,
								  this.gameViewController.incorporacion.transform.position.z);
			EffectManager.instance.AddEffect(
				TRANSLATE_EFFECT_KEY,
				new TranslateEffect(0.5f, new Vector3(-this.gameViewController.incorporacion.transform.position.x, this.gameViewController.incorporacion.transform.position.y,
				                                      this.gameViewController.incorporacion.transform.position.z),
				                    this.gameViewController.incorporacion.transform, () => {
					
					gameViewController.continentBanner.gameObject.SetActive(true);
					gameViewController.continentBannerText.text
						= Localization.Instance.Localize(this.continents[0].localizationKey);


					// The world y is captured before the banner jumps to AvailableUnits' local y,
					// so the slide can return it to where it started.
					float initialY = gameViewController.continentBanner.transform.position.y;
					gameViewController.continentBanner.transform.localPosition
						= new Vector3(this.gameViewController.continentBanner.transform.localPosition.x,
					              this.gameViewController.AvailableUnits.transform.localPosition.y,
					              this.gameViewController.continentBanner.transform.localPosition.z);


					EffectManager.instance.AddEffect(
						CONTINENT_TRANSLATE_EFFECT_KEY,
						new TranslateEffect(0.5f, new Vector3(gameViewController.continentBanner.transform.position.x,
											initialY,
											gameViewController.continentBanner.transform.position.z),
											gameViewController.continentBanner.transform, null));
				}));
		}
		this.gameViewController.ataque.SetActive(false);
		this.gameViewController.reagrupe.SetActive(false);
		this.gameViewController.AvailableUnits.text = localPlayer.Reinforcements.ToString();
		if (this.selectedNation != null) {
			this.gameViewController.AddToCountry.text = Localization.Instance.Localize(selectedNation.localizationKey);
		} else {
			// With no selection, both buttons are disabled regardless of the checks above.
			this.gameViewController.AddToCountry.text = " ";
			this.gameViewController.Minus.interactable = false;
			this.gameViewController.Plus.interactable = false;
		}
		// Ok appears for intermediate continents and StatusButton for the last one. Example: with
		// 2 continents left and a pool of 0, Ok shows; after Ok, 1 continent is left and
		// StatusButton shows instead.
		if (localPlayer.Reinforcements == 0 && this.continents.Count != 1) {
			this.gameViewController.okButton.SetActive(true);
		} else {
			this.gameViewController.okButton.SetActive(false);
		}
		if (localPlayer.Reinforcements == 0 && this.continents.Count == 1) {
			this.gameViewController.StatusButton.gameObject.SetActive(true);
		} else {
			this.gameViewController.StatusButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The whole placedTroops dictionary goes into a single action. The pool is not checked here.
	/// </summary>
	override public void doAction() {
		PlaceTroopAction action = ActionFactory.Instance.CreatePlaceTroopAction(this.localPlayer, this.placedTroops);
		this.localPlayer.AddActionToQueue(action);
		this.gameViewController.incorporacion.SetActive(false);
		gameViewController.continentBanner.gameObject.SetActive(false);
		if (gameViewController.OnlineGame) {
			gameViewController.SendAction(action);
		}
	}

	/// <summary>
	/// Clearing placements here means the next activation starts with an empty dictionary.
	/// </summary>
	override public void OnDisable() {
		if (this.selectedNationGlow != null) {
			Destroy(this.selectedNationGlow);
		}
		this.placedTroops.Clear();
		this.selectedNation = null;
	}
}
