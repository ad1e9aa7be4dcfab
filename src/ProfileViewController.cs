/*
 * Drives a profile screen. Start subscribes to the tournament ranking events, then a coroutine
 * waits one frame, shows an ad, and fills the name, email and picture from the stored user. It
 * then requests the player's monthly tournament ranking, builds 30 achievement icons in a grid
 * keyed by tag, and tints the earned ones. The ranking success and failure callbacks fill in
 * points and position, and each removes both handlers. Escape and Back load the Menu scene, and
 * CloseSession also carries a persistent SceneMessenger object into it.
 */
using DorvaVia;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System;

public class ProfileViewController : MonoBehaviour {
        
        public Image profileImg;
        public Text userName;
        public Text email;
        public Text position;
        public Text points;
        public GameObject achievementIconPrefab;
        public GameObject grid;

        public Image achievementImg;
        public Text achievementName;
        public Text achievementDescription;

        public GameObject Spinner;
        public GameObject currentAchievement;

        public GameObject achivementSpinner;
        public GameObject pointsSpinner;
        public GameObject pointsObject;
        public GameObject closePanel;

        private User user;

        /// <summary>
        /// Maps each icon's achievementTag to its grid object. It is filled in LoadDataAsync and
        /// read by both achievement-tinting methods, and Add throws if two icons report the same
        /// tag.
        /// </summary>
        private Dictionary<string, GameObject> achievementsInGrid;

		/// <summary>
		/// Searches the scene on every access rather than caching, and yields null when no such
		/// component is loaded.
		/// </summary>
		public static ProfileViewController Instance{
			get{
				return FindObjectOfType(typeof(ProfileViewController)) as ProfileViewController;
			}
		}

        void Start() {
                SuscribeElvitroEvents();
                StartCoroutine(LoadDataAsync());
        }

        void Update() {
            if (Input.GetKeyDown(KeyCode.Escape)) {

                Back();

            }
        }



        IEnumerator LoadDataAsync() {
        // Defers the rest of the setup to the frame after Start, so the ranking handlers are
        // already attached when the request goes out.
        yield return null;

        // The boolean is whether the "fnaPerfil" key exists in PlayerPrefs. ShowFacebook uses it
        // to gate whether a native ad is actually shown.
        PublicityController.Instance.ShowPublicity(PlayerPrefs.HasKey("fnaPerfil"), PlacementsEnum.DEFAULT, "Profile");

        // Loads the user stored
        user = Singleton<UserData>.instance.GetUser();
        userName.text = user.nickName;
        email.text = user.email;
        ImageDownloader.GetImageByUrl(user.profilePicturePath, profileImg);

        // Searches the user position in the monthly tournament
        ElvitroManager.tournamentServices.RetrievePlayerRankingInTournament(PlayerPrefs.GetString("MonthlyTournament"), Singleton<UserData>.instance.GetUser().id, 0);

        // Creates the available achievements in an empty grid
        achievementsInGrid = new Dictionary<string, GameObject>();

        // The tag is read only after Init(i), so the dictionary key is whatever Init assigns for
        // index i.
        for (int i = 0; i < 30; i++) {
            GameObject achievement = Instantiate(achievementIconPrefab);
            achievement.GetComponent<AchievementIcon>().Init(i);
            achievement.transform.SetParent(grid.transform);
            // SetParent keeps world scale by default, which can alter local scale under the grid.
            // Resetting it gives each icon its prefab size.
            achievement.transform.localScale = new Vector3(1, 1, 1);
            achievementsInGrid.Add(achievement.GetComponent<AchievementIcon>().achievementTag, achievement);
        }

        // Sets the achivements found into de grid
        SetUserAchievements();
    }

    void SuscribeElvitroEvents() {
        ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull += PointsCallBack;
        ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail += PointsFailCallBack;
    }

    public void SetUserAchievements() {

        // Inverts the manager's tag-to-ID map so a user achievement ID can find its icon. For
        // example, an entry tag "T" with ID "X" becomes "X"→"T", and an earned "X" then lights
        // icon "T". Add throws if two tags share one ID.
        Dictionary<string, string> reverseDic = new Dictionary<string, string>(); // <AchievementID, MyTag>
        foreach (KeyValuePair<string, string> entry in AchievementManager.Instance.achievements) {
            reverseDic.Add(entry.Value, entry.Key);
        }

        var achievements = Singleton<UserData>.instance.GetAchievements();

        if (0 < achievements.Count) {
            for (int i = 0; i < achievements.Count; i++) {
                // IDs with no known tag are skipped. Matching icons become opaque white, and all
                // other icons keep their current color.
                if (reverseDic.ContainsKey(achievements[i].achievementId) && achievementsInGrid[reverseDic[achievements[i].achievementId]] != null) {
                    achievementsInGrid[reverseDic[achievements[i].achievementId]].GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                }
            }
        }

        // Removing a handler that was never added has no effect on a C# event.
        ElvitroManager.achievementServices.onAchievementsFound -= FindArchivementsCallback;
        if (Spinner != null) {
           Spinner.SetActive(false);
        }

        if (achivementSpinner != null) {
           achivementSpinner.SetActive(false);
        }

    }

    /// <summary>
    /// Does the same tinting as SetUserAchievements, but with the list passed by
    /// onAchievementsFound. It then unsubscribes itself so it handles a single result.
    /// </summary>
    void FindArchivementsCallback(List<UserAchievement> userAchievements) {

        Dictionary<string, string> reverseDic = new Dictionary<string, string>(); // <AchievementID, MyTag>
        foreach (KeyValuePair<string, string> entry in AchievementManager.Instance.achievements) {
            reverseDic.Add(entry.Value, entry.Key);
        }

        if (0 < userAchievements.Count) {
            for (int i = 0; i < userAchievements.Count; i++) {
                if (reverseDic.ContainsKey(userAchievements[i].achievementId) && achievementsInGrid[reverseDic[userAchievements[i].achievementId]] != null) {
                    achievementsInGrid[reverseDic[userAchievements[i].achievementId]].GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                }
            }
        }
        ElvitroManager.achievementServices.onAchievementsFound -= FindArchivementsCallback;
        if (Spinner != null) {
            Spinner.SetActive(false);
        }

        if (achivementSpinner != null) {
            achivementSpinner.SetActive(false);
        }
    }        

    /// <summary>
    /// On ranking failure, shows "-" in both fields and stops the spinner. It detaches both
    /// handlers so a later ranking result no longer reaches this screen.
    /// </summary>
    void PointsFailCallBack(string error) {

            if (points != null) {
                points.text = "-";
            }

            if (position != null) {
                position.text = "-";
            }

            if (pointsSpinner != null) {
	            pointsSpinner.SetActive(false);
            }
            ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail -= PointsFailCallBack;
            ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= PointsCallBack;
        }


        /// <summary>
        /// Treats the first list entry as this player; for example, position 7 shows as "# 7". An
        /// empty list throws an index error, which the catch turns into "-" and "# -".
        /// </summary>
        void PointsCallBack(List<PlayerInRanking> playerList) {

            pointsObject.SetActive(true);
            try {
                points.text = playerList[0].accumulatedPoints;
                position.text = "# " + playerList[0].position;
            }
            catch(Exception e) {
                if (points != null) {
                    points.text = "-";
                }
                if (position != null) {
                    position.text = "# -";
                }
                Debug.LogError(e.Message);
            }

            // Both handlers are removed here as well, so success and failure each end the
            // subscription.
            ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= PointsCallBack;
            ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail -= PointsFailCallBack;

            if (pointsSpinner != null) {
	            pointsSpinner.SetActive(false);
            }
        }



	/// <summary>
	/// Starts the download coroutine for the given URL.
	/// </summary>
	public void getUrlImageCallback(string imageURL){
		 
		StartCoroutine(downloadProfileImg(imageURL));
	}
	
	/// <summary>
	/// The 1x1 texture is replaced by the downloaded one. The sprite covers the whole texture with
	/// a centered pivot, and the color is reset to white so the image shows untinted.
	/// </summary>
	IEnumerator downloadProfileImg(string url){
		
		Texture2D texture = new Texture2D(1, 1);
		 
		WWW www = new WWW(url);
		
		yield return www;	
		
		texture = www.texture;
		 
		Sprite image = Sprite.Create(texture, new Rect(0,0,texture.width, texture.height), new Vector2(0.5f, 0.5f));
		
		profileImg.sprite = image;
		profileImg.color = Color.white;
	}

		/// <summary>
		/// Fills the detail panel, hides the children of the previously selected icon, and then
		/// shows the children of the new one, so only one icon shows its children at a time.
		/// Selecting the same icon again hides and then re-shows them.
		/// </summary>
		public void showAchievement(GameObject selectedAchievement, string name, string description, Sprite sprite) {
            AudioManager.instance.ForcePlaySfx("snd_paper");
			achievementImg.sprite = sprite;
			achievementName.text = name;
			achievementDescription.text = description;

			if(currentAchievement != null) {
				foreach(Transform t in currentAchievement.transform) {
				t.gameObject.SetActive(false);
				}
			}

			currentAchievement = selectedAchievement;
			foreach(Transform t in currentAchievement.transform) {
				t.gameObject.SetActive(true);
			}

		}

		public void Back() {
            AudioManager.instance.PlaySfx("snd_back");
            // The spinner stays visible while Menu loads asynchronously.
            Spinner.SetActive(true);
			SceneManager.LoadSceneAsync("Menu");
		}

		public void OpenClosePanel(){
			closePanel.SetActive(true);
		}
	
		public void CloseClosePanel(){
			closePanel.SetActive(false);
		}
	
		public void CloseSession(){
            // The object is marked DontDestroyOnLoad so its SceneMessenger survives into the Menu
            // scene.
            GameObject sceneMessage = GameObject.Instantiate(new GameObject());
            DontDestroyOnLoad(sceneMessage);
            sceneMessage.AddComponent<SceneMessenger>();
            SceneManager.LoadSceneAsync("Menu");
		}
}
