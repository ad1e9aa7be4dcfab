using System;
using UnityEngine;

namespace Widow.Ads
{
    /// <summary>
    /// One entry of a placement's "adNetworkPriority" array, {"adNetwork": "AudienceNetwork"}; the
    /// entry's place in the array is its priority.
    /// </summary>
    public class AdNetworkPriority
    {
        protected JSONObject json;

        protected AdNetworks adNetwork;

        protected static string AD_NETWORK = "adNetwork";

        public AdNetworkPriority(JSONObject json)
        {
            this.json = json;

            // A missing or unknown network name gives None.
            if (this.json[AD_NETWORK] == null || !Enum.TryParse(this.json[AD_NETWORK].ToStringUnquoted(), out adNetwork) || !Enum.IsDefined(typeof(AdNetworks), adNetwork))
            {
                adNetwork = AdNetworks.None;
            }
        }

        public JSONObject GetJson()
        {
            return json;
        }

        public AdNetworks GetAdNetwork()
        {
            return adNetwork;
        }
    }
}
