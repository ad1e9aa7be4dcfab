using System.Collections.Generic;
using DorvaVia;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using Widow.Ads;

/// <summary>
/// <para>This is the game over screen, which showes some stats about the live game when it is over
/// </para>
/// </summary>
public class GameOverViewController : MonoBehaviour {

	public GameObject PlayerCellPrefab;
	public GameObject Content;
	public Image[] imagesToTint;
	public GameObject mainPanel;
	public ObjectiveAndStats oas;

	private List<GameObject> playerCells = new List<GameObject>();
	private OnGameOverDidClose onGameOverDidClose;

	public bool goToLobby = false;

	public Text points;

	public Text Ranking_Text;

	public GameObject AchievementContainer;
	public GameObject AchievementImagePrefab;

	public GameObject[] disableIfNoAchievements;
	
	public GameObject ShowMapButton;
	public List<GameObject> LayersToHide;
	private List<GameObject> ActiveLayers;
	public Map mapa;
	private List<Glow> GlowList;
	private bool MapGlowDeleted;

	public GameObject playerPointBox;

	/// <summary>
	/// gets the instance of GameOverViewController
	/// </summary>
	/// <value>The instance of GameOverViewController if it is available, null otherwise</value>
	public static GameOverViewController Instance
	{
		// Looked up by scene search on every access, so it is null while no active instance
		// exists.
		get { return FindObjectOfType(typeof(GameOverViewController)) as GameOverViewController; }
	}
	
	/// <summary>
	/// Initializes this instance of GameOverViewController. 	
	/// Iterates through the whole Game.Instance.Players array and fills it accordingly.
	/// </summary>
	public void Init()
	{
        Debug.Log("GameOverViewController INIT");
		if (ShowMapButton != null) {
			ShowMapButton.SetActive(false);
		}

		// Cells from an earlier Init are destroyed before the list is refilled.
		if(playerCells != null)
			foreach(GameObject g in playerCells)
				Destroy(g);

		if(Game.Instance.Players != null)
		{
			// Order is winner first, then objective eliminations, then other eliminations.
			List<Player> players = OrderByPosition(Game.Instance.Players);
			
			int position = 0;
			int previousTroopCount = -1;

			foreach (Player player in players) {
				
				if(this.PlayerCellPrefab != null) {

					// Position rises only when the troop total differs from the previous player's,
					// before this cell gets its number. Totals 10, 10, 5 give positions 1, 1, 2.
					int troopCount = player.GetTotalNumberOfTroops();

					if(previousTroopCount != troopCount)
						position += 1;

					previousTroopCount = troopCount;

					GameObject playerCell = Instantiate(this.PlayerCellPrefab);
					
					playerCell.transform.SetParent(this.Content.transform);

					if(playerCell.GetComponent<GameOverCell>() != null)
						playerCell.GetComponent<GameOverCell>().Init(player, position);
					
					// The parented prefab is given a fixed 1.15 scale.
					playerCell.transform.localScale = new Vector3(1.15f, 1.15f, 1.15f);
					if(playerCells != null)
						playerCells.Add(playerCell);

				}
				
			}
			

			Player local = null;
            // Online, the local player is the last one the view controller reports as local;
            // offline it is looked up by the stored player name.
            if(GameViewController.Instance.OnlineGame) {
                foreach(Player p in Game.Instance.Players)
                    if(GameViewController.Instance.IsPlayerLocal(p))
                    	local = p;
            } else {
				// Hide point box
				if(playerPointBox != null)
					playerPointBox.SetActive(false);
					
				if(PlayerPrefs.HasKey("PlayerName"))
                	local = Game.Instance.GetPlayerWithName(PlayerPrefs.GetString("PlayerName"));
			}

			if(local != null)
			{
				// Zero or positive points show with a plus sign, for example 12 shows as +12 and
				// -3 as -3.
				if(points != null)
					this.points.text = local.points >= 0 ? ("+" + local.points) : (local.points.ToString());


				// The achievement area is hidden only when the list exists and is empty.
				if(local.achievementsThisGame != null)
					if(local.achievementsThisGame.Count < 1)
						foreach(GameObject d in disableIfNoAchievements)
							d.SetActive(false);
			}
		}
		
		
	}

    

    private void GetPlayerDataCallBack(List<PlayerInRanking> playerList) {
        if(this.Ranking_Text != null) { 
			// Only the first entry's position is shown; an empty reply clears the label.
			this.Ranking_Text.text = playerList.Count > 0 ? ("# " + playerList[0].position) : string.Empty;
        }
    	
		ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= this.GetPlayerDataCallBack;
    }

	/// <summary>
	/// Sets game over screen active
	/// </summary>
	/// <param name="onGameOverDidClose">On game over did close.</param>
	public void Show(OnGameOverDidClose onGameOverDidClose) {
		// Stored so every close path, including after an ad, can call it.
		this.onGameOverDidClose = onGameOverDidClose;
		this.gameObject.SetActive (true);
	}

	/// <summary>
	/// Orders the players by their position.
	/// </summary>
	/// <returns>List of ordered players.</returns>
	/// <param name="players">Players.</param>
	public List<Player> OrderByPosition(List<Player> players) {

		List<Player> list = new List<Player>();

		foreach(Player p in players)
			if(Game.Instance.winner == p)
				list.Add(p);

		List<Player> rightEliminations = new List<Player>(); // Players who are defeated because of an other players objective
		List<Player> earliestEliminations = new List<Player>(); // Players who not won and are defeated of other reasons as of an other players objective

		foreach(Player p in players)
			if(Game.Instance.winner != p)
				if(p.LostReason == LostReason.LOST_REASON_OTHER_PLAYER_OBJECTIVE_ACHIEVED)
					rightEliminations.Add(p);
				else
					earliestEliminations.Add(p);


		// Objective eliminations are sorted by ascending nations owned.
		rightEliminations.Sort((p1, p2) => p1.NationsOwned.Count - p2.NationsOwned.Count);
		// Other eliminations are sorted by descending killOrder.
		earliestEliminations.Sort((p1, p2) => p2.killOrder - p1.killOrder);

		foreach(Player p in rightEliminations)
			list.Add(p);

		foreach(Player p in earliestEliminations)
			list.Add(p);
		
		return list;
	}
	
	/// <summary>
	/// Closes the screen
	/// </summary>
	/// <param name="goToLobby">If set to <c>true</c> go to lobby.</param>
	public void Close(bool goToLobby)
	{
		// Each path sets goToLobby before deactivating and before calling onGameOverDidClose.
		if(Widow.Ads.Ads.instance.ShouldShowAd)
		{
			// When a video starts, closing waits for its callback whether or not it finished; when
			// none starts, closing happens at once.
			if(Ads.instance.ShowVideo("AfterGameVideo",null, (bool adFinished, AdNetworks adNetwork) =>
			{
				this.goToLobby = goToLobby;
				gameObject.SetActive(false);
				if(onGameOverDidClose != null)
					onGameOverDidClose();
			}))
				Debug.Log("DoNothing");
			else
			{
				this.goToLobby = goToLobby;
				gameObject.SetActive(false);
				if(onGameOverDidClose != null)
					onGameOverDidClose();
			}
		}
		else
		{
			this.goToLobby = goToLobby;
			gameObject.SetActive(false);
			if (onGameOverDidClose != null)
				onGameOverDidClose();
		}

		// The button sound plays right away, even while an ad is still pending.
		AudioManager.instance.PlaySfx("snd_button");
	}

	/// <summary>
	/// Hides the game over controller while showing the map button.
	/// </summary>
	public void HideGameOverController()
	{
		AudioManager.instance.PlaySfx("snd_MapScroll");

		// Only layers that were active are recorded, so showing again restores just those.
		ActiveLayers = new List<GameObject>();

		foreach(GameObject g in LayersToHide){
			if(g.activeSelf){
				g.SetActive(false);
				ActiveLayers.Add(g);
			}
		}

		// Glows are turned off once; later hides skip the search.
		if(!MapGlowDeleted){
			HideMapGlow();
		}


		ShowMapButton.SetActive(true);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the game over controller while hiding the map button.
	/// </summary>
	public void ShowGameOverController()
	{
		gameObject.SetActive(true);
		ShowMapButton.SetActive(false);

		// ActiveLayers is filled by HideGameOverController, so this expects a hide to come first.
		foreach(GameObject g in ActiveLayers){
			g.SetActive(true);
		}
	}

	/// <summary>
	/// Hides the map's glow effect.
	/// </summary>
	private void HideMapGlow()
	{
		GlowList = new List<Glow>();

		foreach(Continent continent in mapa.continents){
			foreach(Nation nation in continent.nations){
				if(nation.GetComponentInChildren<Glow>()){
					GlowList.Add(nation.GetComponentInChildren<Glow>());
				}
			}
		}

		foreach(Glow glow in GlowList){
			glow.gameObject.SetActive(false);
		}

		MapGlowDeleted = true;
	}

	/// <summary>
	/// Shows the objective and stats.
	/// </summary>
	/// <param name="p">P.</param>
	public void ShowObjectiveAndStats(Player p)
	{
		oas.Init (p);
		oas.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// <para>On game over did close delegate
	/// </para>
	/// </summary>
	public delegate void OnGameOverDidClose();
	
}
