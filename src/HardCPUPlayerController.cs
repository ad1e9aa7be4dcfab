/*
 * Drives a harder computer player's turn through four decision hooks: placing reinforcements,
 * choosing the next attack, moving troops into a just-conquered nation, and fortifying. Each hook
 * reads map ownership and troop counts and scores candidates with the inherited
 * CalculateTroopsNeededToAttack, CalculateTroopsNeededToDefend and CalculateOffensiveCapacity
 * helpers. It then queues at most one troop action, sometimes followed by a phase change. Every
 * queued action is built by ActionFactory and added to the player's queue. When the game is
 * online, the same action is also sent through gameViewController, so both sides get the same
 * actions in the same order.
 */
using UnityEngine;
using System.Collections.Generic;

public class HardCPUPlayerController : CPUPlayerController {

    public HardCPUPlayerController () {

    }

    /// <summary>
    /// Decides how many troops follow a conquest from LastAttackingNation into LastConqueredNation,
    /// and always ends by queuing a return to the ATTACK phase. troopsToMove is a running score: if
    /// it ends at zero or below, no move action is queued.
    /// </summary>
    protected override void ThinkAboutMovingTroops () {
        var troopsToMove = 0;
		var continents = game.map.GetContinentsOwnedByPlayer (player);

		// The attacker sits in a continent the player fully owns and borders another continent, so
		// it keeps two more troops.
		if(continents.Contains(player.LastAttackingNation.continent) && player.LastAttackingNation.HasIntercontinentalConnection ()){
			troopsToMove -= 2;
		}
		// The conquered nation lies in a fully owned continent and borders another continent, so
		// it is worth two more troops.
		if(continents.Contains(player.LastConqueredNation.continent) && player.LastConqueredNation.HasIntercontinentalConnection ()){
			troopsToMove += 2;
		}
		// hasFirst stays true only if every enemy neighbour of the conquered nation also borders
		// the attacker, so the conquered nation faces no threat the attacker does not face.
		var hasFirst = true;
		foreach (var firstNeighbour in player.LastConqueredNation.connections){
			if (firstNeighbour.Owner != player) {
				bool found = false;
				foreach (var secondNeighbour in player.LastAttackingNation.connections) {
					if (firstNeighbour == secondNeighbour) {
						found = true;
						break;
					}
				}
				hasFirst = hasFirst && found;
			}
		}
		// When the conquered nation has an enemy the attacker lacks, up to two troops move only if
		// the reverse holds: every enemy of the attacker also borders the conquered nation.
		if (hasFirst == false) {
			var hasSecond = true;
			foreach (var firstNeighbour in player.LastAttackingNation.connections) {
				if (firstNeighbour.Owner != player) {
					bool found = false;
					foreach (var secondNeighbour in player.LastConqueredNation.connections) {
						if (secondNeighbour == firstNeighbour) {
							found = true;
							break;
						}
					}
					hasSecond = hasSecond && found;
				}
			}
			if (hasSecond) {
				// Leaves one troop behind; an attacker with 4 troops adds Min(2, 3) = 2.
				var troopsAvailable = player.LastAttackingNation.Troops - 1;
				troopsToMove += Mathf.Min (2, troopsAvailable);
			}
		}else{
			// Otherwise the attacker keeps the larger of its attack and defence needs. Only the
			// surplus beyond that, less one, may move, and only while the conquered nation still
			// needs troops.
			var defendFirst = CalculateTroopsNeededToAttack (player.LastAttackingNation);
			var defendSecond = CalculateTroopsNeededToDefend (player.LastAttackingNation);
			var defend = Mathf.Max (defendFirst, defendSecond);
			if(player.LastAttackingNation.HasIntercontinentalConnection()){
				foreach (var continent in continents)
					if(continent.nations.Contains(player.LastAttackingNation)){
						defend += Random.Range(1, 2);
						break;
					}
			}
			var neededTroopsSecondFirst = CalculateTroopsNeededToAttack (player.LastConqueredNation);
			var neededTroopsSecondSecond = CalculateTroopsNeededToDefend (player.LastConqueredNation);
			var neededTroopsSecond = Mathf.Max (neededTroopsSecondFirst, neededTroopsSecondSecond);
			var availableTroopsFirst = player.LastAttackingNation.Troops;
			if (availableTroopsFirst > defend && neededTroopsSecond > 0) {
				// Example: 6 troops with defend 3 gives 6 - 3 - 1 = 2, so 2 are added; with defend
				// 4 only 1 is added. The Troops > defend test keeps this at zero or more.
				float availableTroops = availableTroopsFirst - defend - 1;
				troopsToMove += (int)Mathf.Min (2f, availableTroops);
			}
		}
		// Caps the move so the attacker keeps one troop, and caps it at two during ATTACK or
		// MOVING_TROOPS. For example, a score of 4 from a nation with 5 troops becomes Min(4, 4)
		// and then 2.
		if (troopsToMove > 0) {
			troopsToMove = Mathf.Min (troopsToMove, player.LastAttackingNation.Troops - 1);
			if (player.PlayerPhase == PlayerPhase.ATTACK || player.PlayerPhase == PlayerPhase.MOVING_TROOPS) {
				troopsToMove = Mathf.Min (2, troopsToMove);
			}
			var moveTroopsCommand = ActionFactory.Instance.CreateMoveTroopAction (player, player.LastAttackingNation, player.LastConqueredNation, troopsToMove);
			player.AddActionToQueue (moveTroopsCommand);
			if (gameViewController.OnlineGame)
				gameViewController.SendAction (moveTroopsCommand);
		}
		var endMoveTroopsCommand = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.ATTACK);
		player.AddActionToQueue (endMoveTroopsCommand);	
		if (gameViewController.OnlineGame)
			gameViewController.SendAction (endMoveTroopsCommand);
    }

    /// <summary>
    /// Queues at most one fortifying move per call and then returns. For each nation with movable
    /// troops it first tops up a friendly neighbour that is short of defenders, then feeds one that
    /// needs attackers. Failing both, it shifts the surplus toward a better-connected neighbour or
    /// one on a continent border.
    /// </summary>
    protected override void ThinkAboutFortifications () {
        var continents = game.map.GetContinentsOwnedByPlayer (player);
		foreach (var fromNation in player.NationsOwned) {
			var availableTroops = fromNation.NumberOfTroopsAvailableForMovement;
			if (availableTroops <= 0)
				continue;
			// A nation guarding the border of a fully owned continent keeps two extra defenders.
			var neededToDefend = CalculateTroopsNeededToDefend (fromNation);
			if (IsNationInContinents (continents, fromNation) && fromNation.HasIntercontinentalConnection ())
				neededToDefend += 2;
			if (availableTroops > neededToDefend) {
				var availableToMove = availableTroops - neededToDefend;
				foreach (var neighbour in fromNation.connections) {
					if (neighbour.Owner != player)
						continue;
					// Computes the neighbour's deficit; e.g. a need of 5 with 2 held and a surplus
					// of 4 sends Min(3, 4) = 3.
					var needToDefend = CalculateTroopsNeededToDefend (neighbour) - neighbour.Troops;
					if (needToDefend > 0) {
						var _action = ActionFactory.Instance.CreateMoveTroopAction (player, fromNation, neighbour, Mathf.Min (needToDefend, availableToMove));
						player.AddActionToQueue (_action);
						if (gameViewController.OnlineGame)
							gameViewController.SendAction (_action);
						return;
					}
				}
				var neededToAttack = CalculateTroopsNeededToAttack (fromNation);
				if (availableTroops > neededToAttack) {
					// The later check on both needs implies this one, so every move further down
					// sends this attack-based surplus.
					availableToMove = availableTroops - neededToAttack;
					foreach (var neighbour in fromNation.connections) {
						if (neighbour.Owner != player)
							continue;
						// Here the neighbour's full attack need, not a deficit, decides and caps
						// the move.
						var needToDefend = CalculateTroopsNeededToAttack (neighbour);
						if (needToDefend > 0) {
							var _action = ActionFactory.Instance.CreateMoveTroopAction (player, fromNation, neighbour, Mathf.Min (needToDefend, availableToMove));
							player.AddActionToQueue (_action);
							if (gameViewController.OnlineGame)
								gameViewController.SendAction (_action);
							return;
						}
					}
				}
				if (availableTroops > neededToAttack && availableTroops > neededToDefend) {
					Nation nationTo = null;
					// The threshold starts at this nation's enemy-neighbour count. An owned
					// neighbour with more connections than that, and more than any earlier pick,
					// receives the surplus.
					int maxAvailable = fromNation.GetEnemyControlledNationConnectionsCount (player);
					foreach (var firstNeighbour in fromNation.connections) {
						if (firstNeighbour.Owner == player && firstNeighbour.connections.Count > maxAvailable){
							nationTo = firstNeighbour;
							maxAvailable = firstNeighbour.connections.Count;
						}
					}
					if (nationTo != null) {
						var moveTroopsCommand = ActionFactory.Instance.CreateMoveTroopAction (player, fromNation, nationTo, availableToMove);
						player.AddActionToQueue (moveTroopsCommand);
						if (gameViewController.OnlineGame)
							gameViewController.SendAction (moveTroopsCommand);
						return;
					}
					// If no such neighbour exists and this nation borders only its own continent,
					// the surplus goes to the first owned neighbour that borders another
					// continent.
					if (!fromNation.HasIntercontinentalConnection ()) {
						foreach (var neighbour in fromNation.connections) {
							if (neighbour.Owner != player) continue;
							if (neighbour.HasIntercontinentalConnection ()) {
								var moveTroopsCommand = ActionFactory.Instance.CreateMoveTroopAction (player, fromNation, neighbour, availableToMove);
								player.AddActionToQueue (moveTroopsCommand);
								if (gameViewController.OnlineGame)
									gameViewController.SendAction (moveTroopsCommand);
								return;
							}
						}
					}
				}
			}
		}
		// Reached only when every owned nation was skipped or found nowhere to send troops.
		var endMoveTroopsCommand = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.END_TURN);
		player.AddActionToQueue (endMoveTroopsCommand);
		if (gameViewController.OnlineGame)
			gameViewController.SendAction (endMoveTroopsCommand);
    }

    /// <summary>
    /// Returns false after queuing a phase change when no reinforcements remain, and true after
    /// queuing one placement otherwise.
    /// </summary>
    protected override bool ThinkAboutReinforcements() {
		if (player.Reinforcements == 0) {
			// In the initial reinforcement rounds the turn ends. In later rounds, owning a
			// continent leads to CONTINENT_REINFORCEMENTS; without one, the DIGITAL turn type goes
			// straight to ATTACK and other turn types end the turn.
			if (game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND || game.RoundType == RoundType.SECOND_REINFORCEMENTS_ROUND) {
				var _action = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.END_TURN);
				player.AddActionToQueue (_action);
				if (gameViewController.OnlineGame)
					gameViewController.SendAction (_action);
			} else {
				if (player.GetOwnedContinents ().Count == 0) {
					if (gameViewController.game.TurnType == TurnType.DIGITAL_TURN_TYPE) {
						var _action = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.ATTACK);
						player.AddActionToQueue (_action);
						if (gameViewController.OnlineGame)
							gameViewController.SendAction (_action);
					} else{
						var _action = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.END_TURN);
						player.AddActionToQueue (_action);
						if (gameViewController.OnlineGame)
							gameViewController.SendAction (_action);
					}
				} else {
					var _action = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.CONTINENT_REINFORCEMENTS);
					player.AddActionToQueue (_action);
					if (gameViewController.OnlineGame)
						gameViewController.SendAction (_action);
				}
			}
			return false;
		}
		Continent contToDefend = null;
		var continents = game.map.GetContinentsOwnedByPlayer (player);
		// Defence comes first: if an owned continent is reported as most endangered, one troop
		// goes to its border nation with the highest defence need.
		if (continents.Count > 0) {
			contToDefend = GetContinentInMostDangerousSituation (continents);
		}
		if (contToDefend != null) {
			Nation nationTo = null;
			var troopsNeeded = 0;
			foreach (var nation in contToDefend.nations) {
				if (nation.Owner != player || !nation.HasIntercontinentalConnection ())
					continue;
				var neededTroopsToDefend = CalculateTroopsNeededToDefend (nation);
				if (neededTroopsToDefend > troopsNeeded) {
					nationTo = nation;
					troopsNeeded = neededTroopsToDefend;
				}
			}

			var defendTroops = new Dictionary<Nation, int>{ { nationTo, Mathf.Min (player.Reinforcements, 1) } };
			var defendAction = ActionFactory.Instance.CreatePlaceTroopAction (player, defendTroops);

			player.AddActionToQueue (defendAction);
			if (gameViewController.OnlineGame)
				gameViewController.SendAction (defendAction);

			return true;
		}

		// Otherwise the target is the first continent from GetContinentsToConquer, or a random
		// fully owned continent when that list is empty. The integer Random.Range excludes its
		// upper bound, so the index stays inside the list.
		var continentsToConquer = GetContinentsToConquer ();
		Continent toConquer = null;
		if(continentsToConquer.Count == 0){
			
			var ownedContinents = game.map.GetContinentsOwnedByPlayer (player);
			if (ownedContinents.Count > 0) {
				toConquer = ownedContinents [Random.Range (0, ownedContinents.Count)];
			}
		}else{
			var toConquerPossibility = continentsToConquer [0];
			toConquer = toConquerPossibility.continent;
		}
		var troopsToPlace = 0;
		var nationTargetConnections = 0;
		var nationTargetIntercontinentalConnections = 0;

		Nation nationTarget = null;
		// Among owned nations here that still need troops to attack, the winner is the one facing
		// the most enemy troops within its own continent. Enemy troops across continent borders
		// break ties, and the winner receives its attack need.
		foreach (var nation in toConquer.nations) {
			
			if (nation.Owner != player)
				continue;
			var troopsNeededToAttack = CalculateTroopsNeededToAttack (nation);
			if (troopsNeededToAttack <= 0)
				continue;
			var connectionsWeight = 0;
			var intercontinentalConnectionsWeight = 0;
			foreach (var connection in nation.connections) {
				if (connection.Owner == player)
					continue;
				if(Nation.IsConnectionIntercontinental(nation, connection)){
					intercontinentalConnectionsWeight += connection.Troops;
				}else{
					connectionsWeight += connection.Troops;
				}
			}
			
			// The comparisons are strict and start from zero, so a nation with no same-continent
			// enemy troops wins only through intercontinental troops. On a full tie the earlier
			// nation is kept.
			if (connectionsWeight > nationTargetConnections) {
				nationTargetConnections = connectionsWeight;
				nationTargetIntercontinentalConnections = intercontinentalConnectionsWeight;
				troopsToPlace = troopsNeededToAttack;
				nationTarget = nation;
			} else if(connectionsWeight == nationTargetConnections && intercontinentalConnectionsWeight > nationTargetIntercontinentalConnections){
				nationTarget = nation;
				troopsToPlace = troopsNeededToAttack;
				nationTargetIntercontinentalConnections = intercontinentalConnectionsWeight;
			}
		}
		// if no nation of the continent can attack, choose the one with most enemy neighbours
		if (nationTarget == null) {
			int highestConnectionsNo = 0;
			foreach (var nation in player.NationsOwned) {
				int curConnectionsNo = 0;
				foreach (var connection in nation.connections) {
					if (connection.Owner != player) {
						curConnectionsNo++;
					}
				}
				if (curConnectionsNo > highestConnectionsNo) {
					highestConnectionsNo = curConnectionsNo;
					nationTarget = nation;
					// This fallback searches every owned nation, not just the continent, and
					// places all remaining reinforcements.
					troopsToPlace = player.Reinforcements; 
				}
			}
		}
		// Example: 5 reinforcements and an attack need of 3 place 3 troops here.
		var troops = new Dictionary<Nation, int>{ { nationTarget, Mathf.Min (player.Reinforcements, troopsToPlace) } };
		var placeAction = ActionFactory.Instance.CreatePlaceTroopAction (player, troops);

		player.AddActionToQueue (placeAction);
		if (gameViewController.OnlineGame)
			gameViewController.SendAction (placeAction);
		return true;
    }

    /// <summary>
    /// Queues one attack per call, or the FORTIFY phase when no attack qualifies.
    /// </summary>
    protected override void ThinkNextAttack () {
        var offensivePossibilities = new List<NationOffensivePossibility> ();

		foreach (var nation in player.NationsOwned) {
			if(nation.Troops <= 1)
				continue;
			var offensiveCapacity = CalculateOffensiveCapacity (nation);
			if (offensiveCapacity > 0) {
				NationOffensivePossibility possibility = new NationOffensivePossibility ();
				possibility.nation = nation;
				possibility.offensiveCapacity = offensiveCapacity;
				offensivePossibilities.Add (possibility);

			}
		}
		foreach (var skillPossibility in offensivePossibilities) {
			// The required capacity grows with conquests this turn: aggressiveness 2 after 4
			// conquests needs 2 * Sqrt(4) = 4.
			double agressiveness = player.NumberOfConqueredNationsInTurn == 0 ? player.Agressiveness : player.Agressiveness * Mathf.Sqrt (player.NumberOfConqueredNationsInTurn);
			if (skillPossibility.offensiveCapacity >= agressiveness) {
				Nation attackNation = null;
				float defenceScore = 0;

				foreach (var nation in skillPossibility.nation.connections) {
					if (nation.Owner == player)
						continue;
					// The score is the troop lead, at least 1, times 1.5 for a same-continent
					// target and 1.2 when ObjectiveManager.getPlayerToDestroy is true for its
					// owner. For example, 8 against 3 in the same continent gives 7.5. Since every
					// score is at least 1, any enemy neighbour can be chosen.
					float score = Mathf.Max (skillPossibility.nation.Troops - nation.Troops, 1);
					if (skillPossibility.nation.continent == nation.continent) {
						score *= 1.5f;
					}
					if(ObjectiveManager.getPlayerToDestroy(player.objectiveId, nation.Owner)){
						score *= 1.2f;
					}
					if (score > defenceScore) {
						attackNation = nation;
						defenceScore = score;
					}
				}
				// The first qualifying candidate in NationsOwned order attacks; later candidates
				// are not compared.
				if (attackNation != null) {
					var attackAction = ActionFactory.Instance.CreateAttackAction (player, skillPossibility.nation, attackNation);
					player.AddActionToQueue (attackAction);
					if (gameViewController.OnlineGame)
						gameViewController.SendAction (attackAction);
					return;
				}
			}
		}
		// Before any conquest this turn, a candidate may still attack the first enemy neighbour it
		// outnumbers at least two to one, e.g. 6 against 3.
		if(player.NumberOfConqueredNationsInTurn == 0){
			foreach (var skillPossibility in offensivePossibilities) {
				Nation attackNation = null;
				foreach (var nation in skillPossibility.nation.connections) {
					if (nation.Owner == player || skillPossibility.nation.Troops < 2 * nation.Troops)
						continue;
					attackNation = nation;
					break;
				}
				if(attackNation != null){
					var attackAction = ActionFactory.Instance.CreateAttackAction (player, skillPossibility.nation, attackNation);
					player.AddActionToQueue (attackAction);
					if (gameViewController.OnlineGame)
						gameViewController.SendAction (attackAction);
					return;
				}
			}
		}
		var fortifyAction = ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.FORTIFY);
		player.AddActionToQueue (fortifyAction);
		if (gameViewController.OnlineGame)
			gameViewController.SendAction (fortifyAction);
    }
}
