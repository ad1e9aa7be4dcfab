using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A continent of the map, held by Map.continents as a scene object; Map links each listed nation
/// back to it on Awake. Owning every nation of it gives `value` extra troops each reinforcement.
/// </summary>
public class Continent : MonoBehaviour
{
	public contName contName;
	public int value;
	public string localizationKey;
	public List<Nation> nations;

	/// <summary>
	/// True only when every nation of the continent belongs to player.
	/// </summary>
	public bool IsOwnedBy(Player player) {
		foreach (Nation nation in nations) {
			if (nation.Owner != player) {
				return false;
			}
		}
		return true;
	}

	public int GetNationCountOwnedBy(Player player) {
		int count = 0;
		foreach (Nation nation in nations) {
			if (nation.Owner == player) {
				count++;
			}
		}
		return count;
	}

	public int GetTroopCountOwnedBy(Player player) {
		int count = 0;
		foreach (Nation nation in nations) {
			if (nation.Owner == player) {
				count += nation.Troops;
			}
		}
		return count;
	}

	public int GetTroopCount() {
		int count = 0;
		foreach (Nation nation in nations) {
			count += nation.Troops;
		}
		return count;
	}
}
