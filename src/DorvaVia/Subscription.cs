/*
 * Converts a subscription record between a JSONObject and plain public fields, in both directions.
 * CreateSubscriptionFromJson reads each key, strips the surrounding quotes from string values with
 * FixJsonString and fills a new instance. ConvertSubscriptionToJson writes the same keys back, so
 * the two round-trip through the JSON names (user, type) rather than the field names (userId,
 * subscriptionTypeId).
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Class that implements a Subscription
/// </summary>

namespace DorvaVia
{
    public class Subscription
    {
        public string userId, effectiveDate, expirationDate, duration, subscriptionTypeId;
        public bool recurrent, active;
        public string token;

        public Subscription() { }

        /// <summary>
        /// Every key except token must be present. Only token is checked, and it falls back to an
        /// empty string when its lookup gives null; the other lookups call ToString directly and
        /// would throw on null.
        /// </summary>
        public static Subscription CreateSubscriptionFromJson(JSONObject json)
        {
            Subscription newSubscription = new Subscription();
            newSubscription.userId = FixJsonString(json["user"].ToString());
            newSubscription.effectiveDate = FixJsonString(json["effectiveDate"].ToString());
            newSubscription.expirationDate = FixJsonString(json["expirationDate"].ToString());
            newSubscription.duration = FixJsonString(json["duration"].ToString());
            newSubscription.subscriptionTypeId = FixJsonString(json["type"].ToString());
            newSubscription.recurrent = (bool)json["recurrent"];
            newSubscription.active = (bool)json["active"];
            newSubscription.token = json["token"] != null ? FixJsonString(json["token"].ToString()) : string.Empty;

            return newSubscription;
        }

        public JSONObject ConvertSubscriptionToJson()
        {
            JSONObject newSubscriptionJson = new JSONObject();
            newSubscriptionJson.AddField("user", userId);
            newSubscriptionJson.AddField("effectiveDate", effectiveDate);
            newSubscriptionJson.AddField("expirationDate", expirationDate);
            newSubscriptionJson.AddField("duration", duration);
            newSubscriptionJson.AddField("type", subscriptionTypeId);
            newSubscriptionJson.AddField("recurrent", recurrent);
            newSubscriptionJson.AddField("active", active);
            newSubscriptionJson.AddField("token", token);

            return newSubscriptionJson;
        }

        /// <summary>
        /// Trims whitespace, then removes at most one leading and one trailing double quote, each
        /// checked on its own. For example, ' "abc" ' becomes abc, and a lone quote becomes an
        /// empty string.
        /// </summary>
        static string FixJsonString(string str)
        {
            string result = str.Trim();
            if (result.StartsWith("\""))
            {
                result = result.Remove(0, 1);
            }
            if (result.EndsWith("\""))
            {
                result = result.Remove(result.Length - 1, 1);
            }
            return result;
        }
    }
}
