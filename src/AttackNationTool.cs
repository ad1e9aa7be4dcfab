/*
 * Lets the local player pick one of their own nations as the attack source and then an adjacent
 * nation they do not own as the target, and queues an AttackAction for that pair. Two fields hold
 * the state: selectedNation and nationToAttack. Their property setters keep map glows in step and
 * refresh the panel. OnTap decides which field a tap changes. doAction does nothing until both
 * fields are set, then queues the action and, in online games, also sends it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AttackNationTool : LocalPlayerTool {
	/// <summary>
	/// Source nation. OnEnable and OnTap sometimes assign the field directly, which skips the glow
	/// rebuild and UI refresh that the SelectedNation setter performs.
	/// </summary>
	private Nation selectedNation;
	public Nation nationToAttack;
	/// <summary>
	/// Holds one glow per connection of the source nation whose owner differs from the source
	/// owner. DeleteSelectedNationGlow destroys all of them and empties the list.
	/// </summary>
	public List<GameObject> targetNationsGlows;
	/// <summary>
	/// Single glow on the current target. It is replaced each time NationToAttack is set and
	/// destroyed by several branches of UpdateUserInterface.
	/// </summary>
	public GameObject targetGlow;
	/// <summary>
	/// These keys tag the panel slide and banner widen effects in EffectManager, so RemoveEffects
	/// can remove both.
	/// </summary>
	protected const string TRANSLATE_EFFECT_KEY = "ATTACK_NATION_TOOL_TRANSLATE_EFFECT_KEY";
	protected const string WIDEN_EFFECT_KEY = "ATTACK_NATION_TOOL_WIDEN_EFFECT_KEY";
	private GameObject selectedNationGlow;
	/// <summary>
	/// The setter clears candidate glows only when the value changes, builds them for any non-null
	/// value, then refreshes the panel. Setting null therefore just clears the glows.
	/// </summary>
	public Nation SelectedNation {
		get {
			return this.selectedNation;
		} set {
			Nation old = this.selectedNation;
			this.selectedNation = value;
			if (this.selectedNation != old) {
				this.DeleteSelectedNationGlow();
			}
			if (this.selectedNation != null) {
				this.CreateSelectedNationGlow();
			}
			this.UpdateUserInterface();
		}
	}
   /// <summary>
   /// The setter always destroys the previous targetGlow before creating a new one.
   /// UpdateUserInterface then runs and may destroy the new glow again, for example when no source
   /// is selected.
   /// </summary>
   public Nation NationToAttack {
		get {
			return this.nationToAttack;
		} set {
			this.nationToAttack = value;
            if (targetGlow != null) {
                GameObject.Destroy(targetGlow);
            }
            targetGlow = Glow.CreateGlowFor(nationToAttack);
			this.UpdateUserInterface();
		}
	}
	/// <summary>
	/// The list must exist before OnTap or the setters add to it.
	/// </summary>
	private void Awake() {
		this.targetNationsGlows = new List<GameObject>();
	}
	/// <summary>
	/// Both fields are reset directly rather than through the setters, so no glows are built and
	/// the panel is not refreshed here.
	/// </summary>
	override public void OnEnable() {
		base.OnEnable();
		this.selectedNation = null;
		this.nationToAttack = null;
		this.RemoveEffects();
	}
	/// <summary>
	/// Destroys every glow this tool created so none stay on the map while another tool is active.
	/// </summary>
	override public void OnDisable() {
		base.OnDisable();
		this.DeleteSelectedNationGlow();
        if (targetGlow != null) {
            GameObject.Destroy(targetGlow);
        }
	}
	/// <summary>
	/// Precondition: selectedNation is non-null. Every neighbour owned by a different player gets a
	/// candidate glow.
	/// </summary>
	private void CreateSelectedNationGlow() {
		foreach (Nation adjacent in this.selectedNation.connections) {
			if (adjacent.Owner != this.selectedNation.Owner) {
				this.targetNationsGlows.Add(Glow.CreateGlowFor(adjacent));
			}
		}
	}
	private void DeleteSelectedNationGlow() {
		foreach (GameObject glow in this.targetNationsGlows) {
			Destroy(glow);
		}
		this.targetNationsGlows.Clear();
	}
	/// <summary>
	/// With nothing selected, only an own nation with more than one troop and an enemy connection
	/// becomes the source; anything else plays the error sound. Once a source exists, a connected
	/// nation not owned by the local player becomes the target, and tapping the source again
	/// deselects it.
	/// </summary>
	override public void OnTap(Nation nation) {
		if (nation == null) {
			this.RemoveEffects();
			return;
		}
		// When both are chosen, any tap on a nation clears the whole selection instead of
		// retargeting.
		if (this.SelectedNation != null && this.nationToAttack != null) {
			this.RemoveEffects();
			this.SelectedNation = null;
			this.NationToAttack = null;
			return;
		}
		if (this.selectedNation == null) {
			// Example: an own nation with 1 troop is rejected, and so is an own nation with 3
			// troops whose neighbours are all friendly.
			if (nation.Owner == localPlayer) {
				if (nation.Troops > 1) {
					if (nation.HasEnemyConnection()) {
						SelectedNation = nation;
						UpdateUserInterface();
					} else {
						AudioManager.instance.PlaySfx("error");
					}
				} else {
					AudioManager.instance.PlaySfx("error");
				}
			} else {
				AudioManager.instance.PlaySfx("error");
			}
			return;
		}
		// A nation with no owner also counts as a valid target.
		if (nation.Owner == null || nation.Owner != localPlayer) {
			if (this.selectedNation.IsConnectedTo(nation)) {
				this.NationToAttack = nation;
			} else {
				AudioManager.instance.PlaySfx("error");
			}
		} else if (nation == this.selectedNation) {
			this.RemoveEffects();
			this.SelectedNation = null;
			this.NationToAttack = null;
		} else if (nation.Owner == this.localPlayer && nation.Troops > 1) {
			this.RemoveEffects();
			this.SelectedNation = null;
			this.nationToAttack = null;
			this.OnTap(nation);
		}
	}
	protected void RemoveEffects() {
		EffectManager.instance.RemoveEffect(TRANSLATE_EFFECT_KEY, true);
		EffectManager.instance.RemoveEffect(WIDEN_EFFECT_KEY, true);
	}
   /// <summary>
   /// The fields are not cleared after queuing. The panel is hidden and attackedThisTurn is set.
   /// </summary>
   override public void doAction() {
		if (this.selectedNation == null || this.nationToAttack == null) {
			return;
		}
		AttackAction action = ActionFactory.Instance.CreateAttackAction(this.localPlayer, this.selectedNation, this.nationToAttack);
		this.localPlayer.AddActionToQueue(action);
		if (gameViewController.OnlineGame) {
			gameViewController.SendAction(action);
		}
		this.RemoveEffects();
		this.gameViewController.ataque.SetActive(false);
		this.localPlayer.attackedThisTurn = true;
    }
	/// <summary>
	/// A long press on an own nation while a source is selected is ignored. Every other long press
	/// behaves like a tap.
	/// </summary>
	override public void OnLongPress(Nation nation) {
		if (this.selectedNation == null || nation.Owner != localPlayer) {
			this.OnTap(nation);
		}
	}
	/// <summary>
	/// Rebuilds the attack panel from the two fields. The setters and OnTap call it after each
	/// change.
	/// </summary>
	override public void UpdateUserInterface() {
		this.gameViewController.StatusButton.gameObject.SetActive(true);
		this.gameViewController.incorporacion.SetActive(false);
		this.gameViewController.reagrupe.SetActive(false);
		this.gameViewController.cancelButton.gameObject.SetActive(false);
		this.gameViewController.attackButtonText.text = Localization.Instance.Localize("AttackMayus");
		this.gameViewController.StatusLabel.text = Localization.Instance.Localize("FinishAttacking");
		if (this.selectedNation == null) {
			this.gameViewController.ataque.SetActive(false);
			this.gameViewController.AttackFromCountryGO.SetActive(false);
			this.gameViewController.AttackFromCountryTroops.text = string.Empty;
			this.gameViewController.AttackFromCountry.text = string.Empty;
		} else {
			// The slide-in runs only when the panel is hidden and no target is chosen. A positive
			// x is mirrored to negative, then animated back over 0.5s; for example, x = 300 moves
			// to -300 and slides to 300.
			if (!this.gameViewController.ataque.activeInHierarchy && this.nationToAttack == null) {
				this.gameViewController.AttackToCountryGO.SetActive(false);
				if (0f < this.gameViewController.ataque.transform.position.x)
					this.gameViewController.ataque.transform.position
						= new Vector3(-this.gameViewController.ataque.transform.position.x,
									  this.gameViewController.ataque.transform.position.y,
									  this.gameViewController.ataque.transform.position.z);
				EffectManager.instance.AddEffect(TRANSLATE_EFFECT_KEY, new TranslateEffect(0.5f, new Vector3(-this.gameViewController.ataque.transform.position.x,
																		   this.gameViewController.ataque.transform.position.y,
																		   this.gameViewController.ataque.transform.position.z),
                              this.gameViewController.ataque.transform, null));
			}
			this.gameViewController.ataque.SetActive(true);
			this.gameViewController.AttackFromCountryTroops.text = this.selectedNation.troops.ToString();
			this.gameViewController.AttackFromCountry.text = Localization.Instance.Localize(this.selectedNation.localizationKey);
			this.gameViewController.AttackFromCountryGO.SetActive(true);
		}
        if (nationToAttack != null)
        {
            if (!this.gameViewController.AttackToCountryGO.activeInHierarchy) 
            {
                this.gameViewController.AttackToCountryGO.SetActive(true);
                // When showOldGUI is 0, the target banner is reset to width 535 when first shown
                // and then widened to 1300 over 0.5s.
                if (PlayerPrefs.GetInt("showOldGUI") == 0)
                    this.gameViewController.AttackToCountryGO.GetComponent<RectTransform>().sizeDelta = new Vector2(535, this.gameViewController.AttackToCountryGO.GetComponent<RectTransform>().sizeDelta.y);
            }
            if (PlayerPrefs.GetInt("showOldGUI") == 0)
                EffectManager.instance.AddEffect(WIDEN_EFFECT_KEY, new WidenEffect(1300, 0.5f, this.gameViewController.AttackToCountryGO.GetComponent<RectTransform>(), null));
            this.gameViewController.AttackToCountryTroops.text = nationToAttack.troops.ToString();
            this.gameViewController.AttackToCountry.text = Localization.Instance.Localize(nationToAttack.localizationKey);
            this.gameViewController.ToContinent = Localization.Instance.Localize(nationToAttack.continent.localizationKey);
            this.gameViewController.AttackToCountryRing.color = Color.white;

            // Each colour image takes the target owner's colour, so this branch reads
            // nationToAttack.Owner.
            for (int i = 0; i < gameViewController.AttackToCountryColorImgs.Length; i++) {
                Image image = gameViewController.AttackToCountryColorImgs[i];
                image.color = ColorManager.getColor(nationToAttack.Owner.colorId);
            }

            this.gameViewController.attackButton.gameObject.SetActive(true);

            // Once a target is chosen, the candidate glows are removed and only targetGlow
            // remains.
            if (targetNationsGlows.Count != 0)
            {
                this.DeleteSelectedNationGlow();
            }
        }
        else
        {
            if (targetGlow != null)
            {
                GameObject.Destroy(targetGlow);
            }
        }
		// If either side is missing, the target half of the panel is blanked to transparent
		// colours and the attack button is hidden.
		if (this.nationToAttack == null || this.selectedNation == null) {
			this.gameViewController.AttackToCountryTroops.text = string.Empty;
			this.gameViewController.AttackToCountryRing.color = new Color(0f, 0f, 0f, 0f);
			foreach (Image image in this.gameViewController.AttackToCountryColorImgs) {
				image.color = new Color(0f, 0f, 0f, 0f);
			}
			this.gameViewController.AttackToCountry.text = string.Empty;
			this.gameViewController.attackButton.gameObject.SetActive(false);
            if (targetGlow != null)
            {
                Destroy(targetGlow);
            }
		}
		// A target owned by the same player as the source keeps no glow.
		if (this.nationToAttack != null && this.selectedNation != null && this.nationToAttack.Owner == this.selectedNation.Owner) {
            if (targetGlow != null)
            {
                Destroy(targetGlow);
            }
		}
	}
}
