/*
 * Manages advertising as a singleton that persists across scenes; in Awake, the first instance is
 * kept and later copies destroy themselves. Start initializes native ads and preloads the default
 * placement for the loading screen, unless the player has premium. ShowPublicity does nothing for
 * premium players. In the Map scene it counts calls and shows an upsell every fourth call;
 * elsewhere it goes straight to ShowFacebook. ShowFacebook shows a native ad only when the
 * placement is available and the caller's flag is true, logging an analytics event first.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PublicityController : MonoBehaviour
{
    /*
    * Collection of tags for views
    */
    public const string IN_GAME_AD = "In-Game Ad";
    public const string ENDED_MATCH = "Ended Match";
    public const string RANKINGS_POPUP = "Rankings Popup";
    public const string LOADING_SCREEN = "Loading Screen";
    public const string TUTORIAL = "Tutorial";
    public const string OFFLINE_MATCH_CONFIG = "Offline Match Config";
    public const string ONLINE_MATCH_CONFIG = "Online Match Config";
    public const string PROFILE = "Profile";

    /// <summary>
    /// Static, so the count is shared across scenes and instances. It is only changed in the Map
    /// scene.
    /// </summary>
    protected static int counter;

    /// <summary>
    /// Finds any loaded controller in the scene and ignores the static instance field.
    /// </summary>
    public static PublicityController Instance{
			get{
				return FindObjectOfType(typeof(PublicityController)) as PublicityController;
			}
		}

	/// <summary>
	/// Set by the first Awake; later instances compare against it and destroy themselves.
	/// </summary>
	protected static PublicityController instance;

	protected string zoneId = "YOUR_ADCOLONY_ZONE_ID";
	
        void Awake() {
		if (instance != null) {
                Destroy (gameObject);
            } else {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

	void Start() {
		if(!UseAds()){
			return;
		}
		// Initializes through the kept static instance rather than this object.
		instance.Init();
	}

    public void Init() {
        NativeAdManager.instance.Init();
        InitAdColony();
        NativeAdManager.instance.Preload( PlacementsEnum.DEFAULT, PublicityController.LOADING_SCREEN );
    }
	
    public void InitAdColony() {
    }
	
	public bool UseAds(){
		if(Premium.HasPremium()){
			return false;
		}
		return true;
	}
	
	/**
	* Shows the right publicity depending on scene
    **/
	public void ShowPublicity(bool placeFNAisActive, PlacementsEnum placementEnum, string name, bool requestNext = true) {
        if (!UseAds()) {
            return;
        }
        
        if(SceneManager.GetActiveScene().name.Equals("Map")){
            counter++;
            Debug.LogError("ACA: " + counter);
            // Starting from 0, calls one to three show an ad if one is available. The fourth call
            // resets the counter to 0 and shows the upsell, so the cycle repeats every four calls.
            if(counter > 3){
                counter = 0;
                InGameUpsellingController.Instance.ShowUpselling();
            } else if(NativeAdManager.instance.IsAvailable(placementEnum)){
                ShowFacebook(placeFNAisActive, placementEnum, name, requestNext);
            }
        }else{
            ShowFacebook(placeFNAisActive, placementEnum, name, requestNext);
        }
    }
	
	protected void ShowAdColony(){
	}
	
	protected void ShowFacebook(bool placeFNAIsActive, PlacementsEnum placementEnum, string name, bool requestNext = true) {

        if (NativeAdManager.instance.IsAvailable(placementEnum)) {
            // When the flag is false, neither the ad nor the analytics event is produced.
            if (placeFNAIsActive) {
                Widow.Analytics.Analytics.AdEvent(
                        new Widow.Analytics.AnalyticsBuilder()
                        .Add(Widow.Analytics.DataType.AdType, "NativeAd")
                        .Add(Widow.Analytics.DataType.Game,DorvaVia.BugsBunnyManager.GetGameID())
                        .Add(Widow.Analytics.DataType.AdConclusion, "Mostrar")
                    );
                NativeAdManager.instance.Show( placementEnum, name, requestNext);
            }
        }
    }
	
}
