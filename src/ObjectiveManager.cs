using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ObjectiveManager is in charge of check the picked objective by the player, to see if he has achieved that objectives.
/// </summary>
public class ObjectiveManager : MonoBehaviour
{
	/// Active obj list.
	public List<int> ObjectiveList;
		
	#region Singleton
	public static ObjectiveManager Instance {
		// FindObjectOfType runs a scene search on every access, so callers that use Instance
		// repeatedly should keep a local reference.
		get { return FindObjectOfType (typeof(ObjectiveManager)) as ObjectiveManager; }
	}
	#endregion

	// Use this for initialization
	void Start () {
		// Any objectives added before Start runs are lost here, so Init must be called after this
		// component has started.
		ObjectiveList = new List<int> ();
	}

	/// <summary>
	/// Inits the objective list, with the destroy objectives that are from a color that don't have a player
	/// e.g. if there is 4 players, and there are the default 6 colors, then the destroy player objectives 13, 14(according to ObjectiveId enum) are added to the objective list.
	/// For that objectives a new big objective is pick by every existing player.
	/// </summary>
	/// <param name="playerCount">The number of player in the game</param>
	public void Init(int playerCount)	{
		// Destroy objectives are 10 + colorId for the six colors 0..5, so ids 10..15 are the only
		// destroy ids.
		for (int i = 0; i < 6; i++) {
			bool colorReserved = false;
			//Do not add the 10 + colorId objective, which is the destroy objective, when the color is reserved by a player
			foreach(Player p in Game.Instance.Players){
				if(p.colorId == i){
					colorReserved = true;
					break;
				}
			}
			// Adding the destroy objective of an unused color marks it as taken, so PickObjective
			// never hands out an objective whose target is absent.
			if(!colorReserved)
				ObjectiveList.Add(ObjectiveId.DESTROY_RED_PLAYER + i);
		}
	}

	/// <summary>
	/// Picks the objective for the player.
	/// </summary>
	/// <returns>The objective.int</returns>
	/// <param name="player">Player.</param>
	public int PickObjective(Player player, bool includeDestructionObjetives)
	{
		int idObjective;
		if (includeDestructionObjetives) {
			// A player may never draw the objective of destroying its own color.
			int thisPlayerObjId = (ObjectiveId.DESTROY_RED_PLAYER + player.colorId);
			do {
				// Random.Range with ints excludes the upper bound, so this draws 1..15, covering
				// objectives 1..9 and destroy ids 10..15.
				idObjective = UnityEngine.Random.Range (1, 16);
			} while(ObjectiveList.Contains (idObjective) || idObjective == thisPlayerObjId);
		} else {
			do {
				// Only the territory objectives 1..9 can be drawn here, since the upper bound 10
				// is excluded.
				idObjective = UnityEngine.Random.Range (1, 10);
			} while(ObjectiveList.Contains (idObjective));
		}
		// The picked id is recorded so no two players receive the same objective.
		ObjectiveList.Add (idObjective);
		return idObjective;
	}

	/// <summary>
	/// Gets the description of the objective, by his objectiveId.
	/// </summary>
	/// <returns>The description.</returns>
	/// <param name="objectiveId">Objective identifier.</param>
	public static string getDescription(int objectiveId)
	{
		switch(objectiveId){
		case ObjectiveId.OBJECTIVE1:
		case ObjectiveId.OBJECTIVE2:
		case ObjectiveId.OBJECTIVE3:
		case ObjectiveId.OBJECTIVE4:
		case ObjectiveId.OBJECTIVE5:
		case ObjectiveId.OBJECTIVE6:
		case ObjectiveId.OBJECTIVE7:
		case ObjectiveId.OBJECTIVE8:
		case ObjectiveId.OBJECTIVE9:
			return Localization.Instance.Localize("Objective"+objectiveId);
		case ObjectiveId.DESTROY_RED_PLAYER:
		case ObjectiveId.DESTROY_WHITE_PLAYER:
		case ObjectiveId.DESTROY_GREEN_PLAYER:
		case ObjectiveId.DESTROY_YELLOW_PLAYER:
		case ObjectiveId.DESTROY_BLACK_PLAYER:
		case ObjectiveId.DESTROY_PURPLE_PLAYER:
			// Destroy ids are 10 + colorId, so subtracting 10 gives the target color, e.g. 13 maps
			// to color 3.
			string playerColor = ColorManager.getName (objectiveId - ObjectiveId.DESTROY_RED_PLAYER);
			return string.Format (Localization.Instance.Localize ("ObjectiveDestroyPlayer"), playerColor);
		default:
			// Ids outside both ranges get the global domination text unless this is an objective
			// game, where such an id has no meaning.
			if (Game.Instance.GameType != GameType.OBJECTIVE_GAME_TYPE)
				return Localization.Instance.Localize ("GlobalDom"); //Dominate the 42 spaces is the other objective, as it has a default objective id, the dom 99% one.
			else
				return Localization.Instance.Localize ("Error");
		}
	}

	/// <summary>
	/// Gets the type of the card, used when player picked his objective, for better description for the player.
	/// </summary>
	/// <returns>The type.</returns>
	/// <param name="objectiveId">Objective identifier.</param>
	public static CardType getType(int objectiveId)
	{
		switch(objectiveId){
		case ObjectiveId.OBJECTIVE1:
		case ObjectiveId.OBJECTIVE2:
		case ObjectiveId.OBJECTIVE3:
		case ObjectiveId.OBJECTIVE4:
		case ObjectiveId.OBJECTIVE5:
		case ObjectiveId.OBJECTIVE6:
		case ObjectiveId.OBJECTIVE7:
		case ObjectiveId.OBJECTIVE8:
		case ObjectiveId.OBJECTIVE9:
			return CardType.SHIP;
		case ObjectiveId.DESTROY_RED_PLAYER:
		case ObjectiveId.DESTROY_WHITE_PLAYER:
		case ObjectiveId.DESTROY_GREEN_PLAYER:
		case ObjectiveId.DESTROY_YELLOW_PLAYER:
		case ObjectiveId.DESTROY_BLACK_PLAYER:
		case ObjectiveId.DESTROY_PURPLE_PLAYER:
			return CardType.CANNON;
		default:
			// Every id that is neither a territory nor a destroy objective falls back to the
			// balloon card type.
			return CardType.BALOON;
		}
	}

	/// <summary>
	/// Checks the achieved objective.
	/// </summary>
	/// <returns><c>true</c>, if the objective has been achieved, <c>false</c> otherwise.</returns>
	/// <param name="player">Player.</param>
	/// <param name="objectiveId">Objective identifier.</param>
	/// <param name="game">Game.</param>
	public static bool checkObjectiveAchieved(Player player, int objectiveId, Game game)
	{
		// A value of -1 means no destroy objective was matched, so the destroy check after the
		// switch is skipped.
		int enemyIdToDestroy = -1;
		Continent continent1, continent2, continent3, continent4, continent5, continent6;
		//Objectives and the cases they are explained in comments are shoter than what they actually represent in the user documentation.
		int cont1_CountriesConquered, cont2_CountriesConquered, cont3_CountriesConquered, cont4_CountriesConquered, cont5_CountriesConquered, cont6_CountriesConquered;
		int cont1_TotalCountries, cont2_TotalCountries;
		switch (objectiveId) {
		case ObjectiveId.OBJECTIVE1:
			//Conquer 18 countries from Africa, 5 from North America and 4 from Europe
			continent1 = game.map.getContinentByContName(contName.AFRICA);
			cont1_CountriesConquered = countriesInContinent(player, continent1);
			cont1_TotalCountries = continent1.nations.Count;

			continent2 = game.map.getContinentByContName(contName.AMENORTE);
			cont2_CountriesConquered = countriesInContinent(player, continent2);

			continent3 = game.map.getContinentByContName(contName.EUROPA);
			cont3_CountriesConquered = countriesInContinent(player, continent3);

			// Africa must be owned in full, whatever its nation count, while the other two
			// continents only need fixed minimums.
			if(cont1_CountriesConquered == cont1_TotalCountries && cont2_CountriesConquered >= 5 && cont3_CountriesConquered >= 4)
				return true;
			break;
		case ObjectiveId.OBJECTIVE2:
			//Conquer all the countries from South America and 7 from Europe, plus 3 bordering countries
			continent1 = game.map.getContinentByContName(contName.AMESUR);
			cont1_CountriesConquered = countriesInContinent(player, continent1);
			cont1_TotalCountries = continent1.nations.Count;

			continent2 = game.map.getContinentByContName(contName.EUROPA);
			cont2_CountriesConquered = countriesInContinent(player, continent2);
			//Check if player have bordering countries from both continents
			if(cont1_CountriesConquered == cont1_TotalCountries 
				&& cont2_CountriesConquered >= 7
				&& check3Limitrofes(player, continent1, continent2))
				return true;
			break;
		case ObjectiveId.OBJECTIVE3:
			//Conquer all the countries from Asia and 2 from Sout America
			continent1 = game.map.getContinentByContName (contName.ASIA);
			cont1_CountriesConquered = countriesInContinent(player, continent1);
			cont1_TotalCountries = continent1.nations.Count;

			continent2 = game.map.getContinentByContName (contName.AMESUR);
			cont2_CountriesConquered = countriesInContinent (player, continent2);

			if (cont1_CountriesConquered == cont1_TotalCountries && cont2_CountriesConquered >= 2)
				return true;
			break;
		case ObjectiveId.OBJECTIVE4:
			//Conquer all the countries from Europe, 4 from Asia and 2 from South America
			continent1 = game.map.getContinentByContName(contName.EUROPA);
			cont1_CountriesConquered = countriesInContinent(player, continent1);
			cont1_TotalCountries = continent1.nations.Count;

			continent2 = game.map.getContinentByContName(contName.ASIA);
			cont2_CountriesConquered = countriesInContinent(player, continent2);

			continent3 = game.map.getContinentByContName(contName.AMESUR);
			cont3_CountriesConquered = countriesInContinent(player, continent3);

			if (cont1_CountriesConquered == cont1_TotalCountries && cont2_CountriesConquered >= 4 && cont3_CountriesConquered >= 2)
				return true;
			break;
		case ObjectiveId.OBJECTIVE5:
			//Conquer all the countries from North America, 2 from Oceania and 4 from Asia
			continent1 = game.map.getContinentByContName(contName.AMENORTE);
			cont1_CountriesConquered = countriesInContinent(player, continent1);
			cont1_TotalCountries = continent1.nations.Count;

			continent2 = game.map.getContinentByContName(contName.ASIA);
			cont2_CountriesConquered = countriesInContinent(player, continent2);

			continent3 = game.map.getContinentByContName(contName.OCEANIA);
			cont3_CountriesConquered = countriesInContinent(player,continent3);

			if (cont1_CountriesConquered == cont1_TotalCountries && cont3_CountriesConquered >= 2 && cont2_CountriesConquered >= 4)
				return true;
			break;
		case ObjectiveId.OBJECTIVE6:
			//Conquer 2 from Oceania, 2 from Africa, 2 from South America, 3 from Europe
			//4 from north america and 3 from Asia
			continent1 = game.map.getContinentByContName(contName.OCEANIA);
			cont1_CountriesConquered = countriesInContinent(player, continent1);

			continent2 = game.map.getContinentByContName(contName.AFRICA);
			cont2_CountriesConquered = countriesInContinent(player, continent2);

			continent3 = game.map.getContinentByContName(contName.AMESUR);
			cont3_CountriesConquered = countriesInContinent(player, continent3);

			continent4 = game.map.getContinentByContName(contName.EUROPA);
			cont4_CountriesConquered = countriesInContinent(player, continent4);

			continent5 = game.map.getContinentByContName(contName.AMENORTE);
			cont5_CountriesConquered = countriesInContinent(player, continent5);

			continent6 = game.map.getContinentByContName(contName.ASIA);
			cont6_CountriesConquered = countriesInContinent(player, continent6);

			if(cont1_CountriesConquered >= 2 && cont2_CountriesConquered >= 2
				&& cont3_CountriesConquered >= 2 && cont4_CountriesConquered >= 3
				&& cont5_CountriesConquered >= 4 && cont6_CountriesConquered >= 3)
				return true;
			break;
		case ObjectiveId.OBJECTIVE7:
			//Conquer all countries from Oceania, from North America and 2 from Europe
			continent1 = game.map.getContinentByContName(contName.OCEANIA);
			cont1_CountriesConquered = countriesInContinent(player, continent1);
			cont1_TotalCountries = continent1.nations.Count;

			continent2 = game.map.getContinentByContName(contName.AMENORTE);
			cont2_CountriesConquered = countriesInContinent(player, continent2);
			cont2_TotalCountries = continent2.nations.Count;

			continent3 = game.map.getContinentByContName(contName.EUROPA);
			cont3_CountriesConquered = countriesInContinent(player, continent3);

			if(cont1_CountriesConquered == cont1_TotalCountries && cont2_CountriesConquered == cont2_TotalCountries
				&& cont3_CountriesConquered >= 2)
				return true;
			break;
		case ObjectiveId.OBJECTIVE8:
			//Conquer all countries from South America and Africa and 4 from Asia
			continent1 = game.map.getContinentByContName(contName.AMESUR);
			cont1_CountriesConquered = countriesInContinent(player, continent1);
			cont1_TotalCountries = continent1.nations.Count;

			continent2 = game.map.getContinentByContName(contName.AFRICA);
			cont2_CountriesConquered = countriesInContinent(player, continent2);
			cont2_TotalCountries = continent2.nations.Count;

			continent3 = game.map.getContinentByContName(contName.ASIA);
			cont3_CountriesConquered = countriesInContinent(player, continent3);

			if(cont1_CountriesConquered == cont1_TotalCountries && cont2_CountriesConquered == cont2_TotalCountries
				&& cont3_CountriesConquered >= 4)
				return true;
			break;
		case ObjectiveId.OBJECTIVE9:
			//Conquer all countries from Oceania and Africa and 5 other from North America
			continent1 = game.map.getContinentByContName(contName.OCEANIA);
			cont1_CountriesConquered = countriesInContinent(player, continent1);
			cont1_TotalCountries = continent1.nations.Count;

			continent2 = game.map.getContinentByContName(contName.AFRICA);
			cont2_CountriesConquered = countriesInContinent(player, continent2);
			cont2_TotalCountries = continent2.nations.Count;

			continent3 = game.map.getContinentByContName(contName.AMENORTE);
			cont3_CountriesConquered = countriesInContinent(player, continent3);

			if(cont1_CountriesConquered == cont1_TotalCountries && cont2_CountriesConquered == cont2_TotalCountries
				&& cont3_CountriesConquered >= 5)
				return true;
			break;
		case ObjectiveId.DESTROY_RED_PLAYER:
			// Each destroy case sets the target color, matching the 10 + colorId numbering.
			enemyIdToDestroy = 0;
			break;
		case ObjectiveId.DESTROY_WHITE_PLAYER:
			enemyIdToDestroy = 1;
			break;
		case ObjectiveId.DESTROY_GREEN_PLAYER:
			enemyIdToDestroy = 2;
			break;
		case ObjectiveId.DESTROY_YELLOW_PLAYER:
			enemyIdToDestroy = 3;
			break;
		case ObjectiveId.DESTROY_BLACK_PLAYER:
			enemyIdToDestroy = 4;
			break;
		case ObjectiveId.DESTROY_PURPLE_PLAYER:
			enemyIdToDestroy = 5;
			break;
		// Unknown ids can never be achieved.
		default:
			return false;
		}
		if (enemyIdToDestroy != -1) {
			Player killed = game.GetPlayerWithColorId (enemyIdToDestroy);
			// The objective counts only when this player knocked out the target, so a target
			// eliminated by someone else does not satisfy it.
			if (killed.Lost && killed.killer == player)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Check Three bordering countries between two different continents.
	/// </summary>
	/// <returns><c>true</c>, if the player has the the three bordering countries in the two continents done, <c>false</c> otherwise.</returns>
	/// <param name="player">Player.</param> It's the the player which is checking if it has done the objective. 
	/// <param name="cont1">Continen t1.</param> First continent to check.
	/// <param name="cont2">Continent 2.</param> Second continent to check.
	private static bool check3Limitrofes(Player player, Continent cont1, Continent cont2)
	{
		// This looks for three owned nations outside both given continents that all border one
		// another, which is a triangle in the connection graph.
		foreach (Nation n1 in player.NationsOwned) {
			if (n1.continent != cont1 && n1.continent != cont2) {
				foreach (Nation n2 in player.NationsOwned) {
					// Each nation is compared with the others, so the same nation cannot fill two
					// places in the triangle.
					if (n2.continent != cont1 && n2.continent != cont2 && n1 != n2) {
						foreach (Nation n3 in player.NationsOwned) {
							// Adjacency is checked in one direction only, so the connections lists
							// are expected to be symmetric.
							if (n3.continent != cont1 && n3.continent != cont2 && n3 != n2 && n3 != n1
								&& n1.connections.Contains (n2) && n1.connections.Contains (n3) && n2.connections.Contains (n3))
								return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Gets the continent to conquer in objective, this function is in charge of return a flag to the CPUPlayer, if the CPUPlayer is going to conquer that continent
	/// to get that objective, it should conquer many times, and the method used checks the objective and the continent that the CPUPlayer
	/// </summary>
	/// <returns>a int number defined as: not_cont_to_conquer: 0; cont_to_conquer: 1; cont_to_conquer_alternative: 2</returns>
	/// <param name="objectiveId">Objective identifier.</param>
	/// <param name="cont">Continent.</param>
	public static int getContinentToConquer(int objectiveId, Continent cont)
	{
		// The result is 1 when the whole continent is needed, 2 when only part of it is needed,
		// and 0 when it does not count toward the objective.
		switch (objectiveId) {
		case ObjectiveId.OBJECTIVE1:
			//Conquer 18 countries from Africa, 5 from North America and 4 from Europe
			if (cont.contName == contName.AFRICA)
				return 1;
			else if (cont.contName == contName.AMENORTE)
				return 2;
			else if (cont.contName == contName.EUROPA)
				return 2;
			break;
		case ObjectiveId.OBJECTIVE2:
			//Conquer all the countries from South America and 7 from Europe, plus 3 bordering countries
			if(cont.contName == contName.AMESUR)
				return 1;
			else if(cont.contName == contName.EUROPA)
				return 2;
			break;
		case ObjectiveId.OBJECTIVE3:
			//Conquer all the countries from Asia and 2 from Sout America
			if(cont.contName == contName.ASIA)
				return 1;
			else if(cont.contName == contName.AMESUR)
				return 2;
			break;
		case ObjectiveId.OBJECTIVE4:
			//Conquer all the countries from Europe, 4 from Asia and 2 from South America
			if(cont.contName == contName.EUROPA)
				return 1;
			else if(cont.contName == contName.ASIA)
				return 2;
			else if(cont.contName == contName.AMESUR)
				return 2;
			break;
		case ObjectiveId.OBJECTIVE5:
			//Conquer all the countries from North America, 2 from Oceania and 4 from Asia
			if(cont.contName == contName.AMENORTE)
				return 1;
			else if(cont.contName == contName.OCEANIA)
				return 2;
			else if(cont.contName == contName.ASIA)
				return 2;
			break;
		case ObjectiveId.OBJECTIVE6:
			//Conquer 2 from Oceania, 2 from Africa, 2 from South America, 3 from Europe
			//4 from north america and 3 from Asia
			if(cont.contName == contName.OCEANIA)
				return 2;
			else if(cont.contName == contName.AFRICA)
				return 2;
			else if(cont.contName == contName.AMESUR)
				return 2;
			else if(cont.contName == contName.EUROPA)
				return 2;
			else if(cont.contName == contName.AMENORTE)
				return 2;
			else if(cont.contName == contName.ASIA)
				return 2;
			break;
		case ObjectiveId.OBJECTIVE7:
			//Conquer all countries from Oceania, from North America and 2 from Europe
			if(cont.contName == contName.OCEANIA)
				return 1;
			else if(cont.contName == contName.AMENORTE)
				return 1;
			else if(cont.contName == contName.EUROPA)
				return 2;
			break;
		case ObjectiveId.OBJECTIVE8:
			//Conquer all countries from South America and Africa and 4 from Asia
			if(cont.contName == contName.AMESUR)
				return 1;
			else if(cont.contName == contName.AFRICA)
				return 1;
			else if(cont.contName == contName.ASIA)
				return 2;
			break;
		case ObjectiveId.OBJECTIVE9:
			//Conquer all countries from Oceania and Africa and 5 other from North America
			if(cont.contName == contName.OCEANIA)
				return 1;
			else if(cont.contName == contName.AFRICA)
				return 1;
			else if(cont.contName == contName.AMENORTE)
				return 2;
			break;
		case ObjectiveId.DESTROY_RED_PLAYER:
		case ObjectiveId.DESTROY_WHITE_PLAYER:
		case ObjectiveId.DESTROY_GREEN_PLAYER:
		case ObjectiveId.DESTROY_YELLOW_PLAYER:
		case ObjectiveId.DESTROY_BLACK_PLAYER:
		case ObjectiveId.DESTROY_PURPLE_PLAYER:
			// Destroy objectives depend on no continent, so they always return 0.
			return 0;
		default:
			return 0;
		}
		return 0;
	}

	/// <summary>
	/// Gets the player to destroy. So the playr(which is check if it is going to conquer for a destroy objectives)
	/// gets an enemy and checks his objective, and return true if that enemy is the player to destroy, and false for another case.
	/// </summary>
	/// <returns><c>true</c>, if player to destroy, <c>false</c> otherwise.</returns>
	/// <param name="objectiveId">Objective identifier.</param>
	/// <param name="enemy">Enemy.</param>
	public static bool getPlayerToDestroy(int objectiveId, Player enemy)
	{
		switch (objectiveId) {
		case ObjectiveId.OBJECTIVE1:
		case ObjectiveId.OBJECTIVE2:
		case ObjectiveId.OBJECTIVE3:
		case ObjectiveId.OBJECTIVE4:
		case ObjectiveId.OBJECTIVE5:
		case ObjectiveId.OBJECTIVE6:
		case ObjectiveId.OBJECTIVE7:
		case ObjectiveId.OBJECTIVE8:
		case ObjectiveId.OBJECTIVE9:
			return false;
		case ObjectiveId.DESTROY_RED_PLAYER:
		case ObjectiveId.DESTROY_WHITE_PLAYER:
		case ObjectiveId.DESTROY_GREEN_PLAYER:
		case ObjectiveId.DESTROY_YELLOW_PLAYER:
		case ObjectiveId.DESTROY_BLACK_PLAYER:
		case ObjectiveId.DESTROY_PURPLE_PLAYER:
			// The enemy is the target when its color equals the objective id minus 10.
			if (enemy.colorId == objectiveId - ObjectiveId.DESTROY_RED_PLAYER)
				return true;
			break;
		default:
			return false;
		}
		return false;
	}

	/// <summary>
	/// Calculates countries in a continent conquered by the player.
	/// </summary>
	/// <returns>The in continent.</returns>
	/// <param name="player">Player.</param> The player which is checking if it has done the objective. 
	/// <param name="continent">Continent.</param> The continent to know how many countries of the continent has conquered.
	private static int countriesInContinent(Player player, Continent continent)
	{
		int count = 0;
		foreach(Nation nation in continent.nations)
		{
			// Ownership is compared by reference with the player object.
			if(nation.Owner == player)
				count++;
		}
		return count;
	}
}
