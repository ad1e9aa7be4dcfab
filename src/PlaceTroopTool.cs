/*
 * Lets the local player spread reinforcements over the nations they own before the placement is
 * committed. Tapping an owned nation selects it, highlights it and starts a pending count for it.
 * AddTroop and SubtractTroop move one unit at a time between the player's reinforcement pool and
 * that count, and the nation's label shows the pending total. UpdateUserInterface rebuilds the
 * placement panel after each change: it slides the panel in once, widens the banner while a nation
 * is selected, and chooses which finish button appears. doAction turns the counts into a queued
 * action, which is also sent out in online games. Disabling the tool restores the labels and
 * clears all state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlaceTroopTool : LocalPlayerTool
{
	protected const string TRANSLATE_EFFECT_KEY = "PLACE_TROOP_TOOL_TRANSLATE_EFFECT_KEY";
	protected const string WIDEN_EFFECT_KEY = "PLACE_TROOP_TOOL_WIDEN_EFFECT_KEY";

    public Nation selectedNation;
	public GameObject selectedNationGlow;

	/// <summary>
	/// Holds the pending troops per nation, shown on top of the nation's own troops only in its
	/// label. An entry exists for each nation tapped since the tool was last disabled.
	/// </summary>
	private Dictionary<Nation, int> placedTroops;

	private void Awake()
	{
		placedTroops = new Dictionary<Nation, int>();
    }

	public override void OnTap(Nation nation)
	{
		if (nation != null && nation.Owner == localPlayer)
		{
			// Only one glow exists at a time; the previous selection's glow is destroyed before
			// the new one is made.
			if (selectedNation != null)
			{
				Destroy(selectedNationGlow);
			}
			selectedNation = nation;
			selectedNationGlow = Glow.CreateGlowFor(selectedNation);

			// Tapping a nation again keeps any count already placed on it.
			if (!placedTroops.ContainsKey(nation))
			{
				placedTroops.Add(nation, 0);
			}

			UpdateUserInterface();
		}
		else
		{
			// Tapping nothing, or another player's nation, plays an error sound and keeps the
			// current selection.
			AudioManager.instance.PlaySfx("error");
		}
	}

	public override void OnDisable()
	{
		foreach (Nation nation in placedTroops.Keys)
		{
			// Puts each touched nation's label back to its troops value, dropping the pending part
			// shown during placement.
			nation.gameObject.GetComponentInChildren<TextMesh>().text = nation.troops.ToString();
		}

		base.OnDisable();
		if (selectedNationGlow != null)
		{
			Destroy(selectedNationGlow);
		}
		selectedNation = null;
		placedTroops.Clear();
    }

    public override void SubtractTroop()
    {
        int currentTroops;
        // A missing entry reads as 0, so the pending count never goes below zero.
        placedTroops.TryGetValue(selectedNation, out currentTroops);
        if (currentTroops == 0)
        {
            return;
        }
        placedTroops[selectedNation] -= 1;
        localPlayer.Reinforcements += 1;
        selectedNation.gameObject.GetComponentInChildren<TextMesh>().text = (selectedNation.Troops + placedTroops[selectedNation]).ToString();

        UpdateUserInterface();
    }

    public override void AddTroop()
    {
        // Relies on a selected nation that has an entry, which OnTap creates on selection. An
        // empty pool is the only guard checked here.
        if (localPlayer.Reinforcements == 0)
        {
            return;
        }
        // Example: a nation with 3 troops and 1 pending shows 5 after this step, and the pool
        // drops by one.
        placedTroops[selectedNation] += 1;
        localPlayer.Reinforcements -= 1;
        selectedNation.gameObject.GetComponentInChildren<TextMesh>().text = (selectedNation.Troops + placedTroops[selectedNation]).ToString();

        UpdateUserInterface();
    }

    public override void UpdateUserInterface()
    {
        gameViewController.StatusButton.gameObject.SetActive(false);
		// Shows the selected nation's label, which is its troops plus pending, or a dash when
		// nothing is selected.
		gameViewController.currentPlayerSelectedNationTroopsToAdd.text = selectedNation != null ? selectedNation.gameObject.GetComponentInChildren<TextMesh>().text : "-";
        gameViewController.StatusLabel.text = Localization.Instance.Localize("FinishPlacingTroops");

        // When the panel is already showing, only the banner widen restarts. The new widen
        // replaces any widen still running under the same key.
        if (gameViewController.incorporacion.activeInHierarchy)
        {
			if (selectedNation != null)
			{
				EffectManager.instance.AddEffect(WIDEN_EFFECT_KEY, new WidenEffect(1115f, 0.5f, gameViewController.countryBanner.GetComponent<RectTransform>()));
			}
        }
        else
        {
            gameViewController.incorporacion.SetActive(true);
			gameViewController.continentBanner.gameObject.SetActive(false);
			// On first showing, the banner is set to 535 wide so that the widen to 1115 has a
			// fixed starting width.
			gameViewController.countryBanner.GetComponent<RectTransform>().sizeDelta = new Vector2(535, gameViewController.countryBanner.GetComponent<RectTransform>().sizeDelta.y);
			
			if (0 < gameViewController.incorporacion.transform.position.x)
			{
				// A positive x is mirrored to the left, and the translate below targets the
				// negated x. Example: x = 4 becomes -4, and the panel then slides back to 4.
				gameViewController.incorporacion.transform.position = new Vector3(-gameViewController.incorporacion.transform.position.x, gameViewController.incorporacion.transform.position.y, gameViewController.incorporacion.transform.position.z);
			}
			
            EffectManager.instance.AddEffect(TRANSLATE_EFFECT_KEY, new TranslateEffect(0.5f, new Vector3(-gameViewController.incorporacion.transform.position.x, gameViewController.incorporacion.transform.position.y, gameViewController.incorporacion.transform.position.z), gameViewController.incorporacion.transform));
        }

        gameViewController.ataque.SetActive(false);
        gameViewController.reagrupe.SetActive(false);
		
		if (selectedNation != null && placedTroops.ContainsKey(selectedNation))
		{
            // Minus is enabled only when the selected nation has pending troops that can be taken
            // back.
            if (placedTroops[selectedNation] == 0)
            {
                gameViewController.Minus.interactable = false;
            }
            else
            {
                gameViewController.Minus.interactable = true;
            }
        }
        else
        {
            gameViewController.Minus.interactable = false;
        }

        gameViewController.AvailableUnits.text = localPlayer.Reinforcements.ToString();

        if (localPlayer.Reinforcements > 0)
        {
            gameViewController.Plus.interactable = true;
        }
        else
        {
            gameViewController.Plus.interactable = false;
        }
		
		// With no nation selected, both buttons are disabled, overriding the settings above.
		if (selectedNation != null)
		{
			gameViewController.AddToCountry.text = Localization.Instance.Localize( selectedNation.localizationKey );
		}
		else
		{
			gameViewController.AddToCountry.text = " ";
            gameViewController.Minus.interactable = false;
            gameViewController.Plus.interactable = false;
		}

		List<Continent> playerContinents = localPlayer.GetOwnedContinents();
        // From round 2 on, a player holding at least one continent finishes with the ok button.
        // Otherwise the status button appears once all reinforcements are placed. With zero
        // reinforcements, exactly one of the two conditions holds.
        if (localPlayer.Reinforcements == 0 && playerContinents.Count > 0 && Game.Instance.RoundNumber >= 2)
        {
            gameViewController.okButton.SetActive(true);
        }
        else
        {
            gameViewController.okButton.SetActive(false);
        }

        if (localPlayer.Reinforcements == 0 && (playerContinents.Count == 0 || Game.Instance.RoundNumber < 2))
        {
            gameViewController.StatusButton.gameObject.SetActive(true);
        }
        else
        {
            gameViewController.StatusButton.gameObject.SetActive(false);
        }
    }

    public override void Ok()
	{
		if (selectedNationGlow != null)
		{
			Destroy(selectedNationGlow);
		}
		RemoveEffects();
		gameViewController.incorporacion.SetActive(false);
        GameViewController.Instance.EndPhase();
    }

	protected void RemoveEffects()
	{
		// Effects still running are reset to their start position or width. Finished effects have
		// already left the manager, so they stay as they ended.
		EffectManager.instance.RemoveEffect(TRANSLATE_EFFECT_KEY, true);
		EffectManager.instance.RemoveEffect(WIDEN_EFFECT_KEY, true);
	}

	public override void doAction()
	{
		AudioManager.instance.PlaySfx("snd_button");
        // The whole placedTroops dictionary is passed, including nations left at zero.
        var action = ActionFactory.Instance.CreatePlaceTroopAction(localPlayer, placedTroops);
        localPlayer.AddActionToQueue(action);

		RemoveEffects();
		gameViewController.incorporacion.SetActive(false);

        if (gameViewController.OnlineGame)
        {
            gameViewController.SendAction(action);
        }
    }
}
