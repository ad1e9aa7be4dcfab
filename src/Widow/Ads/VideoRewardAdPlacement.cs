/*
 * Builds a rewarded video placement from JSON: a placement id, a show flag, a frequency cap built
 * from the nested cap object, and an ordered ad network priority list; IsAvailable defers to that
 * cap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Widow.Ads
{
    public class VideoRewardAdPlacement
    {
        protected JSONObject json;

        protected string placementId;

        protected bool mustShow;

        protected VideoRewardFrequencyCap videoRewardFrequencyCap;

        protected List<AdNetworkPriority> adNetworkPriorities;

        protected static string PLACEMENT_ID = "placementId";
        protected static string SHOW = "show";
        protected static string FREQUENCY_CAP = "frequencyCap";
        protected static string AD_NETWORK_PRIORITY = "adNetworkPriority";

        public VideoRewardAdPlacement(JSONObject json)
        {
            this.json = json;

            placementId = this.json[PLACEMENT_ID].ToStringUnquoted();
            mustShow = this.json[SHOW].ToBool();
            // The id is parsed first because the cap keys its PlayerPrefs entries by it, and
            // constructing the cap seeds those entries for a new placement.
            videoRewardFrequencyCap = new VideoRewardFrequencyCap(placementId, this.json[FREQUENCY_CAP]);
            adNetworkPriorities = new List<AdNetworkPriority>();
            // Priorities keep JSON array order.
            for (int i = 0; i < this.json[AD_NETWORK_PRIORITY].Count; i++)
            {
                adNetworkPriorities.Add(new AdNetworkPriority(this.json[AD_NETWORK_PRIORITY][i]));
            }
        }

        public JSONObject GetJson()
        {
            return json;
        }
        
        public string GetPlacementId()
        {
            return placementId;
        }
        
        public bool MustShow()
        {
            return mustShow;
        }
        
        public VideoRewardFrequencyCap GetVideoFrequencyCap()
        {
            return videoRewardFrequencyCap;
        }

        public List<AdNetworkPriority> GetAdNetworkPriorities()
        {
            return adNetworkPriorities;
        }

        public bool IsAvailable()
        {
            // The cap records a show whenever it returns true, so each true result here counts
            // against the daily limit.
            return videoRewardFrequencyCap.IsAvailable();
        }
    }
}
