using System;
using System.Collections.Generic;
using UnityEngine;

namespace Widow.Ads
{
    /// <summary>
    /// Ads hub. The first access creates one persistent object that counts the total played time
    /// and builds the placements and their caps from the ads configuration stored by
    /// GetElvitroValues. No ad network is present here, so a due video is answered with "none
    /// available": ShowVideo returns false and never calls its callbacks, and callers go on at
    /// once.
    /// </summary>
    public class Ads : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key of the raw configuration JSON (the build data's "mediator" object).
        /// </summary>
        public const string ADS_CONFIGURATION_JSON = "WAM - AdsConfiguration";
        /// <summary>
        /// PlayerPrefs key of the seconds played over every session; the caps compare against it.
        /// </summary>
        public const string TOTAL_PLAYED_TIME = "WAM - TotalPlayedTime";

        protected static string BANNER_AD_PLACEMENTS = "bannerAdPlacements";
        protected static string VIDEO_AD_PLACEMENTS = "videoAdPlacements";
        protected static string VIDEO_REWARD_AD_PLACEMENTS = "videoRewardAdPlacements";
        protected static string PLACEMENT_ID = "placementId";
        protected static string SHOW = "show";
        protected static string FREQUENCY_CAP = "frequencyCap";
        protected static string INITIAL_AD = "initialAd";
        protected static string AD_NETWORK_PRIORITY = "adNetworkPriority";

        private static Ads _instance;

        /// <summary>
        /// The configuration text the placements below were built from; they are rebuilt when the
        /// stored text changes.
        /// </summary>
        protected string loadedConfiguration;

        protected Dictionary<string, BannerAdPlacement> bannerAdPlacements = new Dictionary<string, BannerAdPlacement>();
        protected Dictionary<string, VideoRewardAdPlacement> videoRewardAdPlacements = new Dictionary<string, VideoRewardAdPlacement>();
        // A video placement is its show flag, frequency cap, optional initial-ad rule and network
        // list, each kept by placement id.
        protected Dictionary<string, bool> videoAdPlacements = new Dictionary<string, bool>();
        protected Dictionary<string, VideoFrequencyCap> videoFrequencyCaps = new Dictionary<string, VideoFrequencyCap>();
        protected Dictionary<string, VideoInitialAd> videoInitialAds = new Dictionary<string, VideoInitialAd>();
        protected Dictionary<string, List<AdNetworkPriority>> videoAdNetworkPriorities = new Dictionary<string, List<AdNetworkPriority>>();

        public static Ads instance
        {
            get
            {
                if (_instance == null)
                {
                    new GameObject("Ads").AddComponent<Ads>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Premium players and subscribers see no ads.
        /// </summary>
        public bool ShouldShowAd
        {
            get { return !Premium.HasPremium(); }
        }

        void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);

            LoadConfiguration();
        }

        void Update()
        {
            PlayerPrefs.SetFloat(TOTAL_PLAYED_TIME, PlayerPrefs.GetFloat(TOTAL_PLAYED_TIME) + Time.deltaTime);
        }

        /// <summary>
        /// Returns true only when a video is playing, and then calls onVideoStarted and later
        /// onVideoFinished(adFinished, network). A video placement that is due passes its initial-ad
        /// rule while no first ad has shown, and its frequency cap after that; a rewarded placement
        /// passes its own cap. Checking a cap counts as one request on it.
        /// </summary>
        public bool ShowVideo(string placementId, Action onVideoStarted, Action<bool, AdNetworks> onVideoFinished)
        {
            if (!ShouldShowAd)
            {
                return false;
            }

            LoadConfiguration();

            bool due = false;
            List<AdNetworkPriority> adNetworkPriorities;
            if (videoAdPlacements.ContainsKey(placementId))
            {
                if (videoAdPlacements[placementId])
                {
                    if (videoInitialAds.ContainsKey(placementId) && videoInitialAds[placementId].IsFirstAd())
                    {
                        due = videoInitialAds[placementId].IsAvailable();
                    }
                    else
                    {
                        due = videoFrequencyCaps[placementId].IsAvailable();
                    }
                }
                adNetworkPriorities = videoAdNetworkPriorities[placementId];
            }
            else if (videoRewardAdPlacements.ContainsKey(placementId))
            {
                due = videoRewardAdPlacements[placementId].MustShow() && videoRewardAdPlacements[placementId].IsAvailable();
                adNetworkPriorities = videoRewardAdPlacements[placementId].GetAdNetworkPriorities();
            }
            else
            {
                Debug.Log("Ads - No video placement " + placementId + " in the configuration.");
                return false;
            }

            if (!due)
            {
                Debug.Log("Ads - Video placement " + placementId + " is not due.");
                return false;
            }

            // Networks are asked in priority order; none is present, so none has a video.
            foreach (AdNetworkPriority adNetworkPriority in adNetworkPriorities)
            {
                Debug.Log("Ads - " + adNetworkPriority.GetAdNetwork() + " has no video for " + placementId + ".");
            }
            Debug.Log("Ads - No video available for " + placementId + ".");
            return false;
        }

        /// <summary>
        /// Builds every placement from the stored configuration when its text has changed. A
        /// configuration that fails to parse leaves no placements, so no ad is due.
        /// </summary>
        protected void LoadConfiguration()
        {
            string configuration = PlayerPrefs.GetString(ADS_CONFIGURATION_JSON);
            if (configuration == loadedConfiguration)
            {
                return;
            }
            loadedConfiguration = configuration;

            bannerAdPlacements.Clear();
            videoRewardAdPlacements.Clear();
            videoAdPlacements.Clear();
            videoFrequencyCaps.Clear();
            videoInitialAds.Clear();
            videoAdNetworkPriorities.Clear();

            if (string.IsNullOrEmpty(configuration))
            {
                return;
            }

            try
            {
                JSONObject json = new JSONObject(configuration);

                JSONObject banners = json[BANNER_AD_PLACEMENTS];
                for (int i = 0; banners != null && i < banners.Count; i++)
                {
                    BannerAdPlacement banner = new BannerAdPlacement(banners[i]);
                    bannerAdPlacements[banner.GetPlacementId()] = banner;
                }

                JSONObject rewards = json[VIDEO_REWARD_AD_PLACEMENTS];
                for (int i = 0; rewards != null && i < rewards.Count; i++)
                {
                    VideoRewardAdPlacement reward = new VideoRewardAdPlacement(rewards[i]);
                    videoRewardAdPlacements[reward.GetPlacementId()] = reward;
                }

                JSONObject videos = json[VIDEO_AD_PLACEMENTS];
                for (int i = 0; videos != null && i < videos.Count; i++)
                {
                    JSONObject video = videos[i];
                    string placementId = video[PLACEMENT_ID].ToStringUnquoted();
                    videoAdPlacements[placementId] = video[SHOW].ToBool();
                    videoFrequencyCaps[placementId] = new VideoFrequencyCap(placementId, video[FREQUENCY_CAP]);
                    if (video[INITIAL_AD] != null)
                    {
                        // Building the rule counts one more session for this placement.
                        videoInitialAds[placementId] = new VideoInitialAd(placementId, video[INITIAL_AD]);
                    }
                    List<AdNetworkPriority> adNetworkPriorities = new List<AdNetworkPriority>();
                    for (int j = 0; video[AD_NETWORK_PRIORITY] != null && j < video[AD_NETWORK_PRIORITY].Count; j++)
                    {
                        adNetworkPriorities.Add(new AdNetworkPriority(video[AD_NETWORK_PRIORITY][j]));
                    }
                    videoAdNetworkPriorities[placementId] = adNetworkPriorities;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Ads - Bad ads configuration: " + e.Message);
                bannerAdPlacements.Clear();
                videoRewardAdPlacements.Clear();
                videoAdPlacements.Clear();
                videoFrequencyCaps.Clear();
                videoInitialAds.Clear();
                videoAdNetworkPriorities.Clear();
            }
        }
    }
}
