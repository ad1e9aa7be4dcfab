/*
 * Holds the board: every nation sorted by id, the continents and islands, and the reinforcement
 * settings. It answers ownership and lookup queries over them. Awake must run before other code
 * reads nations or Nation.continent, since it builds the sorted array and links each nation to its
 * continent. UpdateState and SaveState exchange a list of per-nation tables matched by position in
 * that sorted array.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class Map: MonoBehaviour
{
	public Nation[] nations;
    public Continent[] continents;
	public Nation[] islands;

	public int initialReinforcementCount;
	public int minRoundReinforcementCount;

	public Continent getContinentByContName(contName contName){
		foreach (var continent in continents) {
			if (continent.contName == contName)
				return continent;
		}
		return null;
	}

	void Awake ()
	{
		// Sort nations by ID
		var objects = FindObjectsOfType (typeof(Nation)) as Nation[];
		// Array.Sort(keys, items) reorders the nations together with their ids, so nations ends up
		// ordered by nationId; equal ids have no guaranteed order.
		var keys = new int[objects.Length];
		for (int i = 0; i < keys.Length; i++) {
			keys [i] = objects [i].nationId;
		}
		Array.Sort (keys, objects);
		nations = objects;

        // set refference to continents for each nation
        foreach (Continent continent in continents)
        {
            foreach (Nation nation in continent.nations)
            {
                nation.continent = continent;
            }
        }
    }

	/// <summary>
	/// An empty islands array counts as owned.
	/// </summary>
	public bool islandsOwner(Player player){
		foreach (var island in islands) {
			if (island.Owner != player)
				return false;
			
		}
		return true;
	}

	public bool AllNationsHaveOwner ()
	{
		foreach (var nation in nations) {
			if (nation.Owner == null)
				return false;
		}
		return true;
	}

	/// <summary>
	/// A continent counts only if every one of its nations is owned; a continent with no nations is
	/// always included.
	/// </summary>
	public List<Continent> GetContinentsOwnedByPlayer (Player player)
	{
		var continents = new List<Continent> ();
		foreach (var continent in this.continents) {
			var owned = true;
			foreach (var nation in continent.nations) {
				if (nation.Owner != player) {
					owned = false;
					break;
				}
			}
			if (owned == true) {
				continents.Add (continent);
			}
		}
		return continents;
	}

	public Nation GetNationWithId (int nationId)
	{
		foreach (var nation in nations) {
			if (nation.nationId == nationId)
				return nation;
		}
		return null;
	}

	public void UpdateState (System.Collections.Hashtable mapHt)
	{
		var ht_nations = (mapHt ["nations"]) as System.Collections.ArrayList;
		// Entry i must describe nations[i], so the list must come from SaveState on a map with the
		// same nations in the same id order.
		for (int i = 0; i < nations.Length; i++) {
			Nation nation = nations [i];
			var ht_nation = ht_nations [i] as System.Collections.Hashtable;
			nation.UpdateState (ht_nation);
		}
	}
	public void SaveState (System.Collections.Hashtable mapHt)
	{
		System.Collections.ArrayList ht_nations = new System.Collections.ArrayList ();
		for (int i = 0; i < nations.Length; i++) {
			Nation nation = nations [i];
			var ht_nation = new System.Collections.Hashtable ();
			nation.SaveState (ht_nation);
			ht_nations.Add (ht_nation);
		}
		mapHt ["nations"] = ht_nations;
	}
	private void CheckConnections ()
	{
		bool valid = true;
		foreach (var nation in nations) {
			foreach (var neighbour in nation.connections) {
				// Reports each one-way link, where a neighbour does not list this nation back.
				if (!neighbour.connections.Contains (nation)) {
					Debug.Log (neighbour.name + " is not linked to " + nation.name);
					valid = false;
				}
			}
		}
		if (valid) {
			Debug.Log (transform.gameObject.name + ": connections are valid");
		} else {
			Debug.Log (transform.gameObject.name + ": connections INVALID");
		}
	}
}
