using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the tools the local player uses on the map, one per phase. GameViewController enables
/// the tool of the active player's phase (ActivatePlayerTool) and disables the previous one, routes
/// map taps to OnTap (through GameInputViewController) and its buttons to AddTroop, SubtractTroop,
/// Ok, doAction and onCancel. Tools start disabled, as in the scene.
/// </summary>
public abstract class LocalPlayerTool : MonoBehaviour
{
	protected Player localPlayer;
	protected GameViewController gameViewController;

	/// <summary>
	/// The tool acts for the active player, which is local whenever a tool is enabled.
	/// </summary>
	public virtual void OnEnable() {
		gameViewController = GameViewController.Instance;
		if (gameViewController != null && gameViewController.game != null && gameViewController.game.Players != null) {
			localPlayer = gameViewController.game.GetActivePlayer();
		}
	}

	public virtual void OnDisable() {
	}

	public virtual void OnTap(Nation nation) {
	}

	public virtual void OnLongPress(Nation nation) {
		OnTap(nation);
	}

	public virtual void AddTroop() {
	}

	public virtual void SubtractTroop() {
	}

	public virtual void Ok() {
	}

	public virtual void doAction() {
	}

	public virtual void onCancel() {
	}

	public virtual void UpdateUserInterface() {
	}

	/// <summary>
	/// Shows the regroup panel (reagrupe) of a move from one nation to another, as the move troop
	/// and fortify tools use it: the troops each nation would have after moving troopsToMove, the
	/// troops still movable, and +/- enabled while troops can be added or taken back. With no
	/// destination only the origin is shown; with no origin the panel is hidden. The first
	/// appearance slides the panel in, like the other panels.
	/// </summary>
	protected void UpdateRegroupPanel(string translateEffectKey, Nation fromNation, Nation toNation, int troopsToMove, int availableTroops) {
		GameObject panel = gameViewController.reagrupe;
		if (fromNation == null) {
			EffectManager.instance.RemoveEffect(translateEffectKey, true);
			panel.SetActive(false);
			return;
		}
		if (!panel.activeInHierarchy) {
			panel.SetActive(true);
			if (0f < panel.transform.position.x) {
				panel.transform.position = new Vector3(-panel.transform.position.x, panel.transform.position.y, panel.transform.position.z);
			}
			EffectManager.instance.AddEffect(translateEffectKey, new TranslateEffect(0.5f, new Vector3(-panel.transform.position.x, panel.transform.position.y, panel.transform.position.z), panel.transform, null));
		}
		Color playerColor = ColorManager.getColor(localPlayer.colorId);
		gameViewController.RegroupFromCountryGO.SetActive(true);
		gameViewController.RegroupFromCountry.text = Localization.Instance.Localize(fromNation.localizationKey);
		gameViewController.RegroupFromCountryTroops.text = (fromNation.Troops - troopsToMove).ToString();
		foreach (Image image in gameViewController.RegroupFromCountryColorImgs) {
			image.color = playerColor;
		}
		if (toNation == null) {
			gameViewController.RegroupToCountryGO.SetActive(false);
			gameViewController.RegroupToCountry.text = string.Empty;
			gameViewController.RegroupToCountryTroops.text = string.Empty;
			gameViewController.RegroupToCountryRing.color = new Color(0f, 0f, 0f, 0f);
		} else {
			gameViewController.RegroupToCountryGO.SetActive(true);
			gameViewController.RegroupToCountry.text = Localization.Instance.Localize(toNation.localizationKey);
			gameViewController.RegroupToCountryTroops.text = (toNation.Troops + troopsToMove).ToString();
			gameViewController.RegroupToCountryRing.color = Color.white;
			foreach (Image image in gameViewController.RegroupToCountryColorImgs) {
				image.color = playerColor;
			}
		}
		foreach (Image connector in gameViewController.RegroupConectors) {
			connector.color = toNation == null ? new Color(0f, 0f, 0f, 0f) : playerColor;
		}
		gameViewController.RegroupAvailableUnits.text = (availableTroops - troopsToMove).ToString();
		gameViewController.RegroupPlus.interactable = toNation != null && troopsToMove < availableTroops;
		gameViewController.RegroupMinus.interactable = toNation != null && troopsToMove > 0;
		gameViewController.RegroupOk.SetActive(toNation != null);
	}

	/// <summary>
	/// Puts the real troop counts back on nation labels that showed a pending move.
	/// </summary>
	protected static void RestoreTroopLabel(Nation nation) {
		if (nation == null) {
			return;
		}
		TextMesh text = nation.gameObject.GetComponentInChildren<TextMesh>();
		if (text != null) {
			text.text = nation.Troops.ToString();
		}
	}

	/// <summary>
	/// Shows a troop count on a nation's label without changing its troops.
	/// </summary>
	protected static void ShowTroopLabel(Nation nation, int troops) {
		TextMesh text = nation.gameObject.GetComponentInChildren<TextMesh>();
		if (text != null) {
			text.text = troops.ToString();
		}
	}
}
