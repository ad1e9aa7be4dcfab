using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton that keeps one ad, one popup and one request delay per placement. Only one ad may
/// exist per placement until Close removes it.
/// </summary>
public class NativeAdManager : MonoBehaviour
{
    // This event is fired when an instance of the NativeAdManager is created.
    public delegate void OnNativeAdManagerInstanceCreatedAction();

    public static event OnNativeAdManagerInstanceCreatedAction onNativeAdManagerInstanceCreated;

    // Singleton instance.
    private static NativeAdManager _instance;

    // All placement GUIs.
    public Dictionary<PlacementsEnum, NativeAdGui> popUps;

    // GUI prefab.
    public GameObject popUpPrefab;

    // Game object to which all GUIs will be parented.
    public GameObject popUpsParent;

    // Spinner shown while a placement is holding the player.
    public GameObject spinner;

    // List of testers.
    public List<string> testDevicesIds = new List<string>();

    // Placement ads.
    protected Dictionary<PlacementsEnum, AudienceNetwork.NativeAd> nativeAds = new Dictionary<PlacementsEnum, AudienceNetwork.NativeAd>();

    // Unshowed placements.
    protected List<PlacementsEnum> UnshowedPlacements = new List<PlacementsEnum>();

    // Event fired when an ad is loaded.
    public delegate void OnNativeAdDidLoadAction(PlacementsEnum placementEnum);
    public event OnNativeAdDidLoadAction onNativeAdDidLoadAction;

    // Event fired when an ad fails.
    public delegate void OnNativeAdDidFailWithErrorAction(PlacementsEnum placementEnum, string error);
    public event OnNativeAdDidFailWithErrorAction onNativeAdDidFailWithErrorAction;

    // Event fired when an ad log an impression.
    public delegate void OnNativeAdWillLogImpressionAction(PlacementsEnum placementEnum);
    public event OnNativeAdWillLogImpressionAction onNativeAdWillLogImpressionAction;

    // Event fired when the ad is clicked.
    public delegate void OnNativeAdDidClickAction(PlacementsEnum placementEnum);
    public event OnNativeAdDidClickAction onNativeAdDidClickAction;

    // Event fired when the ad is closed (dismissed).
    public delegate void OnNativeAdDidCloseAction(PlacementsEnum placementEnum);
    public event OnNativeAdDidCloseAction onNativeAdDidCloseAction;

    // Placements dictionary.
    protected Dictionary<PlacementsEnum, string> placementsIds;

    // Placements request available dictionary.
    protected Dictionary<PlacementsEnum, bool> canRequest;

    // Placements request delay coroutines dictionary.
    protected Dictionary<PlacementsEnum, Func<PlacementsEnum, string, bool, bool, IEnumerator>> requestCoroutines;

    // Placements request delay coroutines running dictionary.
    protected Dictionary<PlacementsEnum, bool> requestCoroutineIsRunning;

    // Placements should hold player dictionary.
    protected Dictionary<PlacementsEnum, bool> shouldHoldPlayer;

    // Signals the spinner should spin.
    protected bool shouldSpin;

    // FB native ads placements setup.
    protected const string placementPrefix = "YOUR_FACEBOOK_APP_ID";
    protected const string defaultPlacementId = "YOUR_DEFAULT_PLACEMENT_ID";
    protected const string offlinePlacementId = "YOUR_OFFLINE_PLACEMENT_ID";
    protected const string playPopUpPlacementId = "YOUR_PLAY_POPUP_PLACEMENT_ID";
    protected const string endGamePlacementId = "YOUR_END_GAME_PLACEMENT_ID";
    protected const string onlinePlacementId = "YOUR_ONLINE_PLACEMENT_ID";
    protected const string onlineRoomsPlacementId = "YOUR_ONLINE_ROOMS_PLACEMENT_ID";
    protected const string inGamePlacementId = "YOUR_IN_GAME_PLACEMENT_ID";

    void Awake()
    {
        // Singleton instance.
        if (_instance == null)
        {
            _instance = this;
            // Keeps ads, popups and pending coroutines alive across scene loads.
            DontDestroyOnLoad(this);
            Debug.Log("Native ad manager instance created.");

            OnNativeAdManagerInstanceCreatedInternalEvent();
        }
        else if (this != _instance)
        {
            // Prevent multiple instances.
            Destroy(this.gameObject);

            Debug.LogWarning("There is already another instance of native ad manager.");
        }

        // Init default settings region.
        Init();
    }

    void Update()
    {
        SpinnerBehaviour();
    }

    /// <summary>
    /// Instance of the NativeAdManager singleton.
    /// </summary>
    public static NativeAdManager instance
    {
        get
        {
            // If no instance already exists try to find one.
            if (_instance == null)
            {
                // Covers access before Awake has run. This expects a NativeAdManager to already be
                // in the scene.
                _instance = FindObjectOfType<NativeAdManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Initialize all the placements ids and start delay coroutines dictionary.
    /// </summary>
    public void Init()
    {
        // A null placementsIds means nothing has been initialized yet. SetPlacementsIds must run
        // first, because every other initializer loops over placementsIds.Count.
        if (placementsIds == null)
        {
            SetPlacementsIds();
            InitializePopUps();
            InitializeShouldHoldPlayerDictionary();
            InitializeCanRequestDictionary();
            InitializeRequestDelayCoroutinesDictionary();
            SetTestDevices();

        }
    }

    /// <summary>
    /// Request an ad for the specified placement, optionally it's possible to decide if a
    /// new request should be made when the ad is dismissed and if the ad must be show
    /// right away when available.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    /// <param name="name">The name given to the ad.</param>
    /// <param name="autoRequest">Auto requests next ad.</param>
    /// <param name="autoShow">Automatically shows the ad when it's available.</param>
    public bool Preload(PlacementsEnum placementEnum, string name = null, bool autoRequest = false, bool autoShow = false)
    {
        // Only one ad may exist per placement. A second preload fails until Close has disposed and
        // removed the first one.
        if (nativeAds.ContainsKey(placementEnum))
        {
            Debug.LogError("There is another native ad preloaded for the placement " + placementEnum.ToString() + ".");

            return false;
        }

        // Requests pause for 16 seconds after each one. If paused and no delay is pending, start
        // one that preloads again when it ends, but only if autoRequest is set.
        if (canRequest[placementEnum])
        {
            // Create the ad.
            AudienceNetwork.NativeAd nativeAd = new AudienceNetwork.NativeAd(placementsIds[placementEnum]);
            Debug.LogError("Facebook native ad " + placementEnum.ToString() + ", is native config enabled: " + nativeAd.IsValid());

            nativeAds.Add(placementEnum, nativeAd);
            popUps[placementEnum].nativeAd = nativeAd;

            // The popup and its call-to-action button are registered so the SDK attributes
            // impressions and clicks to them.
            nativeAd.RegisterGameObjectForImpression(popUps[placementEnum].gameObject, new Button[] { popUps[placementEnum].callToActionButton });

            // Ad event listeners.
            nativeAd.NativeAdDidLoad = delegate ()
            {
                OnNativeAdDidLoadInternalEvent(placementEnum);
            };

            nativeAd.NativeAdDidFailWithError = delegate (string error)
            {
                OnNativeAdDidFailWithErrorInternalEvent(placementEnum, error);
            };

            nativeAd.NativeAdWillLogImpression = delegate ()
            {
                OnNativeAdWillLogImpressionInternalEvent(placementEnum);
            };

            nativeAd.NativeAdDidClick = delegate ()
            {
                OnNativeAdDidClickInternalEvent(placementEnum);
            };

            // Load the ad.
            nativeAd.LoadAd();
            // Marks the ad as loaded but not shown yet. Show and AutoShow both require this.
            UnshowedPlacements.Add(placementEnum);

            if (autoShow)
            {
                StartCoroutine(AutoShow(placementEnum, name));
            }

            canRequest[placementEnum] = false;
            // Passes autoRequest as false so this delay only reopens requests and does not request
            // again.
            StartCoroutine(requestCoroutines[placementEnum](placementEnum, name, false, autoShow));
        }
        else if (!requestCoroutineIsRunning[placementEnum])
        {
            StartCoroutine(requestCoroutines[placementEnum](placementEnum, name, autoRequest, autoShow));
        }

        return true;
    }

    /// <summary>
    /// Show an ad, optionally it's possible to decide if a ne wrequest should be made when
    /// the ad is dismissed.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    /// <param name="name">The name given to the ad.</param>
    /// <param name="requestNext">Requests a new ad when this one is closed.</param>
    public void Show(PlacementsEnum placementEnum, string name, bool requestNext = false)
    {
        // Does nothing unless the ad is valid and not yet shown, so each loaded ad is shown at
        // most once.
        if (IsAvailable(placementEnum) && UnshowedPlacements.Contains(placementEnum))
        {
            nativeAds[placementEnum].name = name;

            popUps[placementEnum].title.text = nativeAds[placementEnum].Title;
            popUps[placementEnum].socialContext.text = nativeAds[placementEnum].SocialContext;
            popUps[placementEnum].callToAction.text = nativeAds[placementEnum].CallToAction;

            popUps[placementEnum].coverImage.sprite = nativeAds[placementEnum].CoverImage;
            popUps[placementEnum].iconImage.sprite = nativeAds[placementEnum].IconImage;

            popUps[placementEnum].gameObject.GetComponent<NativeAdGui>().background.SetActive(true);

            // The impression is logged manually at the moment the popup appears.
            nativeAds[placementEnum].ExternalLogImpression();
            UnshowedPlacements.Remove(placementEnum);

            if (requestNext)
            {
                // When this placement is closed, a new ad is requested once the running delay
                // finishes; the handler then takes itself off, so each show requests once.
                OnNativeAdDidCloseAction requestNextOnClose = null;
                requestNextOnClose = delegate (PlacementsEnum placementEnumClosed)
                {
                    if (placementEnumClosed.Equals(placementEnum))
                    {
                        onNativeAdDidCloseAction -= requestNextOnClose;
                        StartCoroutine(RequestNextDelayed(placementEnum, name));
                    }
                };
                onNativeAdDidCloseAction += requestNextOnClose;
            }
        }
    }

    IEnumerator RequestNextDelayed(PlacementsEnum placementEnum, string name)
    {
        // canRequest is set back to true before the running flag clears, so once this wait ends
        // Preload can request straight away. Otherwise it would find requests paused with a delay
        // running and do nothing.
        yield return new WaitUntil(() => !requestCoroutineIsRunning[placementEnum]);

        Preload(placementEnum, name);
    }

    /// <summary>
    /// Hold the player until the ad is available and shown, the spinner will appear
    /// while the player is being held.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    /// <param name="name">The name given to the ad.</param>
    public void HoldPlayerShow(PlacementsEnum placementEnum, string name)
    {
        // The spinner stays visible while this flag is true. AutoShow clears it when the ad is
        // shown or when no ad waits to be shown.
        shouldHoldPlayer[placementEnum] = true;

        StartCoroutine(AutoShow(placementEnum, name));
    }

    /// <summary>
    /// Signals whether or not the ad for the specified placement is available to be shown.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    public bool IsAvailable(PlacementsEnum placementEnum)
    {
        // A present ad that is not valid yet, for example still loading, counts as unavailable.
        return nativeAds.ContainsKey(placementEnum) && nativeAds[placementEnum].IsValid();
    }

    /// <summary>
    /// Signals whether or not the ad for the specified placement was show.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    public bool AdWasShow(PlacementsEnum placementEnum)
    {
        // Also returns true when nothing was ever preloaded for this placement.
        return !UnshowedPlacements.Contains(placementEnum);
    }

    /// <summary>
    /// Set a new GUI for the specified placement.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    /// <param name="preferedPopUp">The new GUI.</param>
    public void SetPreferedPopUp(PlacementsEnum placementEnum, NativeAdGui preferedPopUp)
    {
        // The new popup takes over this placement and reports its closes to Close. The ad is bound
        // to a popup in Preload, so the change applies from the next preload.
        popUps[placementEnum] = preferedPopUp;
        popUps[placementEnum].placementEnum = placementEnum;
        popUps[placementEnum].onNativeAdGuiCloseAction += new NativeAdGui.OnNativeAdGuiCloseAction(Close);
    }

    /// <summary>
    /// Internal function to set the spinner to spin or not depending if any placement
    /// is holding the player.
    /// </summary>
    protected void SpinnerBehaviour()
    {
        if (shouldHoldPlayer != null)
        {
            // Runs every frame. It casts 0 to Count-1 to placements, so the enum values must be
            // exactly 0 to N-1, with N entries in placementsIds.
            for (int i = 0; i < placementsIds.Count; i++)
            {
                if (shouldHoldPlayer[(PlacementsEnum)i])
                {
                    spinner.SetActive(true);

                    return;
                }
            }
        }

        spinner.SetActive(false);
    }

    /// <summary>
    /// Sets up default state to all the placements.
    /// </summary>
    protected void InitializeShouldHoldPlayerDictionary()
    {
        shouldHoldPlayer = new Dictionary<PlacementsEnum, bool>();

        // Relies on the same rule: the enum values must run from 0 to placementsIds.Count-1.
        for (int i = 0; i < placementsIds.Count; i++)
        {
            shouldHoldPlayer.Add((PlacementsEnum)i, false);
        }
    }

    /// <summary>
    /// Sets up default state to all the placements.
    /// </summary>
    protected void InitializeCanRequestDictionary()
    {
        canRequest = new Dictionary<PlacementsEnum, bool>();

        for (int i = 0; i < placementsIds.Count; i++)
        {
            canRequest.Add((PlacementsEnum)i, true);
        }
    }

    /// <summary>
    /// Sets up default state to all the placements.
    /// </summary>
    protected void InitializeRequestDelayCoroutinesDictionary()
    {
        requestCoroutines = new Dictionary<PlacementsEnum, Func<PlacementsEnum, string, bool, bool, IEnumerator>>();
        requestCoroutineIsRunning = new Dictionary<PlacementsEnum, bool>();

        for (int i = 0; i < placementsIds.Count; i++)
        {
            PlacementsEnum placement = (PlacementsEnum)i;
            requestCoroutineIsRunning.Add(placement, false);
            // Every placement shares the same delay routine. The dictionary lets one placement be
            // given a different routine.
            requestCoroutines.Add(placement, RequestDelayCoroutine);
        }
    }

    /// <summary>
    /// Enable a new request after a delay, call this only if there is a preload request.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    protected IEnumerator RequestDelayCoroutine(PlacementsEnum placementEnum, string name = null, bool autoRequest = false, bool autoShow = false)
    {
        requestCoroutineIsRunning[placementEnum] = true;

        // A request made at t = 0 allows the next request at t = 16 seconds at the earliest.
        yield return new WaitForSeconds(16);

        // This must come before the running flag clears, because RequestNextDelayed waits only on
        // that flag.
        canRequest[placementEnum] = true;

        if (autoRequest)
        {
            Preload(placementEnum, name, autoRequest, autoShow);
        }

        requestCoroutineIsRunning[placementEnum] = false;
    }

    /// <summary>
    /// Instantiate the default GUIs and place them into the game object parent.
    /// </summary>
    protected void InitializePopUps()
    {
        popUps = new Dictionary<PlacementsEnum, NativeAdGui>();

        for (int i = 0; i < placementsIds.Count; i++)
        {
            PlacementsEnum placement = (PlacementsEnum)i;

            GameObject popUp = Instantiate(popUpPrefab);
            // Passing false keeps the prefab's local transform, which is then reset so the popup
            // sits at the parent's origin at unit scale.
            popUp.transform.SetParent(popUpsParent.transform, false);
            popUp.transform.localPosition = Vector3.zero;
            popUp.transform.localScale = Vector3.one;

            // Popups start hidden; only Show makes them visible.
            popUp.GetComponent<NativeAdGui>().background.SetActive(false);

            popUps.Add(placement, popUp.GetComponent<NativeAdGui>());

            popUps[placement].placementEnum = placement;
            popUps[placement].onNativeAdGuiCloseAction += new NativeAdGui.OnNativeAdGuiCloseAction(Close);
        }
    }

    /// <summary>
    /// Set all the placement ids, this is usually the same.
    /// </summary>
    protected void SetPlacementsIds()
    {
        placementsIds = new Dictionary<PlacementsEnum, string>();

        // Each id is the prefix and the placement part joined by an underscore.
        placementsIds.Add(PlacementsEnum.DEFAULT, placementPrefix + "_" + defaultPlacementId);
        placementsIds.Add(PlacementsEnum.OFFLINE, placementPrefix + "_" + offlinePlacementId);
        placementsIds.Add(PlacementsEnum.PLAY_POPUP, placementPrefix + "_" + playPopUpPlacementId);
        placementsIds.Add(PlacementsEnum.END_GAME, placementPrefix + "_" + endGamePlacementId);
        placementsIds.Add(PlacementsEnum.ONLINE, placementPrefix + "_" + onlinePlacementId);
        placementsIds.Add(PlacementsEnum.ONLINE_ROOMS, placementPrefix + "_" + onlineRoomsPlacementId);
        placementsIds.Add(PlacementsEnum.IN_GAME, placementPrefix + "_" + inGamePlacementId);
    }

    /// <summary>
    /// Mark devices as testers to get test ads.
    /// </summary>
    protected void SetTestDevices()
    {
        foreach (var testDeviceId in testDevicesIds)
        {
            AudienceNetwork.AdSettings.AddTestDevice(testDeviceId);
        }
    }

    /// <summary>
    /// Auto request and show an ad for the specified placement.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    protected IEnumerator AutoShow(PlacementsEnum placementEnum, string name)
    {
        // Polls every 0.5 seconds by starting a new coroutine each time. It stops once the ad has
        // loaded and is shown, or once no ad waits to be shown (it failed, was closed or shown, or
        // none was preloaded); either way the player is let go.
        yield return new WaitForSeconds(0.5f);

        if (IsAvailable(placementEnum) || !UnshowedPlacements.Contains(placementEnum))
        {
            shouldHoldPlayer[placementEnum] = false;
            Show(placementEnum, name);
        }
        else
        {
            StartCoroutine(AutoShow(placementEnum, name));
        }
    }

    /// <summary>
    /// Close ad and pop up for the specified placement.
    /// </summary>
    /// <param name="placementEnum">The GUI placement.</param>
    public void Close(PlacementsEnum placementEnum)
    {
        // Calling this a second time finds no entry, so the close event fires only once per ad.
        if (nativeAds.ContainsKey(placementEnum) && nativeAds[placementEnum] != null)
        {
            popUps[placementEnum].GetComponent<NativeAdGui>().background.SetActive(false);
            popUps[placementEnum].GetComponent<NativeAdGui>().nativeAd = null;

            // The ad is disposed and unlinked from its popup before removal, so the placement can
            // be preloaded again.
            nativeAds[placementEnum].Dispose();
            nativeAds[placementEnum] = null;
            nativeAds.Remove(placementEnum);
            // A closed ad will never be shown, so nothing waits to show it (AdWasShow).
            UnshowedPlacements.Remove(placementEnum);

            OnNativeAdDidCloseInternalEvent(placementEnum);
        }
    }

    private void OnNativeAdManagerInstanceCreatedInternalEvent()
    {
        // Fire event.
        if (onNativeAdManagerInstanceCreated != null)
        {
            onNativeAdManagerInstanceCreated();
        }
    }

    protected void OnNativeAdDidLoadInternalEvent(PlacementsEnum placementEnum)
    {
        // Icon and cover images download in coroutines after the ad data arrives.
        StartCoroutine(nativeAds[placementEnum].LoadIconImage(nativeAds[placementEnum].IconImageURL));
        StartCoroutine(nativeAds[placementEnum].LoadCoverImage(nativeAds[placementEnum].CoverImageURL));

        // Fire event.
        if (nativeAds.ContainsKey(placementEnum) && onNativeAdDidLoadAction != null)
        {
            onNativeAdDidLoadAction(placementEnum);
        }
    }

    protected void OnNativeAdDidFailWithErrorInternalEvent(PlacementsEnum placementEnum, string error)
    {
        // A failed ad will never be shown, so nothing waits to show it (AdWasShow).
        UnshowedPlacements.Remove(placementEnum);

        // Fire event.
        if (nativeAds.ContainsKey(placementEnum) && onNativeAdDidFailWithErrorAction != null)
        {
            onNativeAdDidFailWithErrorAction(placementEnum, error);
        }
    }

    protected void OnNativeAdWillLogImpressionInternalEvent(PlacementsEnum placementEnum)
    {
        // Fire event.
        if (nativeAds.ContainsKey(placementEnum) && onNativeAdWillLogImpressionAction != null)
        {
            onNativeAdWillLogImpressionAction(placementEnum);
        }
    }

    protected void OnNativeAdDidClickInternalEvent(PlacementsEnum placementEnum)
    {
        // AdConclusion uses the manager object's name, not the name given to the ad.
        Widow.Analytics.Analytics.AdEvent(new Widow.Analytics.AnalyticsBuilder().Add(Widow.Analytics.DataType.AdType, "Clicked")
        .Add(Widow.Analytics.DataType.Game, DorvaVia.BugsBunnyManager.GetGameID()).Add(Widow.Analytics.DataType.AdConclusion, this.name + " - FB Native"));

        // Fire event.
        if (nativeAds.ContainsKey(placementEnum) && onNativeAdDidClickAction != null)
        {
            onNativeAdDidClickAction(placementEnum);
        }
    }

    protected void OnNativeAdDidCloseInternalEvent(PlacementsEnum placementEnum)
    {
        // Fire event.
        if (onNativeAdDidCloseAction != null)
        {
            onNativeAdDidCloseAction(placementEnum);
        }
    }
}
