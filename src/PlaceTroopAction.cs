using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places reinforcements: adds each nation's troops and takes them from the origin's
/// reinforcements. Sent as two lists of the same length, "NationIds" and "Troops".
/// </summary>
public class PlaceTroopAction : PlayerAction
{
	private Dictionary<Nation, int> troops;

	/// <summary>
	/// The dictionary is copied, since the tools clear theirs when they are disabled.
	/// </summary>
	public void Init(int actionId, Player actionOrigin, Dictionary<Nation, int> troops) {
		InitAction(actionId, actionOrigin, PlayerActionType.PLACE_TROOP_ACTION);
		this.troops = new Dictionary<Nation, int>();
		foreach (KeyValuePair<Nation, int> pair in troops) {
			if (pair.Key != null) {
				this.troops[pair.Key] = pair.Value;
			}
		}
	}

	protected override void Execute() {
		int placed = 0;
		foreach (KeyValuePair<Nation, int> pair in troops) {
			pair.Key.Troops += pair.Value;
			placed += pair.Value;
			UpdateTroopLabel(pair.Key);
		}
		// A local player's tool already took each troop from the reinforcements as it was added,
		// so only CPU and remote players' reinforcements are reduced here; continent bonus troops
		// are not counted in them, hence the floor at 0.
		if (!GameViewController.Instance.IsPlayerLocal(actionOrigin)) {
			actionOrigin.Reinforcements = Mathf.Max(0, actionOrigin.Reinforcements - placed);
		}
		fullyExecuted = true;
	}

	public override Hashtable SaveState() {
		Hashtable ht = base.SaveState();
		ArrayList nationIds = new ArrayList();
		ArrayList troopCounts = new ArrayList();
		foreach (KeyValuePair<Nation, int> pair in troops) {
			nationIds.Add(pair.Key.nationId);
			troopCounts.Add(pair.Value);
		}
		ht["NationIds"] = nationIds;
		ht["Troops"] = troopCounts;
		return ht;
	}
}
