/*
 * Builds a banner placement from a JSON object. The constructor reads the placement id, a show
 * flag and an ordered list of ad network priorities once. Getters then expose these values and the
 * source JSON without parsing again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Widow.Ads
{
    public class BannerAdPlacement
    {
        protected JSONObject json;

        protected string placementId;

        protected bool mustShow;

        protected List<AdNetworkPriority> adNetworkPriorities;

        protected static string PLACEMENT_ID = "placementId";
        protected static string SHOW = "show";
        protected static string AD_NETWORK_PRIORITY = "adNetworkPriority";

        public BannerAdPlacement(JSONObject json)
        {
            adNetworkPriorities = new List<AdNetworkPriority>();

            this.json = json;

            placementId = this.json[PLACEMENT_ID].ToStringUnquoted();
            mustShow = this.json[SHOW].ToBool();
            // Each array element becomes one AdNetworkPriority in array order, so list index
            // matches JSON index; an empty array leaves the list empty.
            for(int i=0; i < this.json[AD_NETWORK_PRIORITY].Count; i ++)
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

        public List<AdNetworkPriority> GetAdNetworkPriorities()
        {
            return adNetworkPriorities;
        }
    }
}
