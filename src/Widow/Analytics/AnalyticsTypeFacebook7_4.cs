using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace Widow.Analytics
{
    /// <summary>
    /// Facebook app events (SDK 7.4). Events Facebook knows by a standard name are sent under it;
    /// the rest keep their own name. Every builder value goes as a parameter named after its
    /// DataType, and an ItemAmount (else a Value) is the value to sum. Nothing is sent before the
    /// SDK is initialized.
    /// </summary>
    public class AnalyticsTypeFacebook7_4 : AnalyticsType
    {
        private static readonly Dictionary<string, string> FACEBOOK_EVENT_NAMES = new Dictionary<string, string>
        {
            { "RegistrationCompleted", "fb_mobile_complete_registration" },
            { "TutorialCompleted", "fb_mobile_tutorial_completion" },
            { "LevelCompleted", "fb_mobile_level_achieved" },
            { "PurchaseStart", "fb_mobile_initiated_checkout" },
            { "PurchaseSuccess", "fb_mobile_purchase" }
        };

        protected override void SendEvent(string eventName, AnalyticsBuilder ab)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            float? valueToSum = null;
            if (ab != null)
            {
                foreach (DataType dataType in ab.GetKeys())
                {
                    parameters[dataType.ToString()] = ab.Get(dataType);
                }
                if (ab.Has(DataType.Currency))
                {
                    parameters["fb_currency"] = ab.Get(DataType.Currency);
                }
                if (ab.Has(DataType.ItemID))
                {
                    parameters["fb_content_id"] = ab.Get(DataType.ItemID);
                }
                valueToSum = ToFloat(ab.Has(DataType.ItemAmount) ? ab.Get(DataType.ItemAmount) : ab.Get(DataType.Value));
            }
            LogAppEvent(FACEBOOK_EVENT_NAMES.ContainsKey(eventName) ? FACEBOOK_EVENT_NAMES[eventName] : eventName, valueToSum, parameters);
        }

        /// <summary>
        /// Sent as an app event with count as the value to sum and the data joined by commas.
        /// </summary>
        public override void CustomEvent(string eventName, int count, string[] data)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (data != null)
            {
                parameters["data"] = string.Join(",", data);
            }
            LogAppEvent(eventName, count, parameters);
        }

        /// <summary>
        /// App events of this SDK version carry no user id.
        /// </summary>
        public override void SetUserId(string userId)
        {
        }

        private void LogAppEvent(string eventName, float? valueToSum, Dictionary<string, object> parameters)
        {
            if (!FB.IsInitialized)
            {
                Debug.Log("Facebook analytics - SDK not initialized, event not sent: " + eventName);
                return;
            }
            FB.LogAppEvent(eventName, valueToSum, parameters);
        }

        /// <summary>
        /// Numbers and numeric text become a float; anything else, or null, gives null.
        /// </summary>
        private static float? ToFloat(object value)
        {
            if (value == null)
            {
                return null;
            }
            try
            {
                return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
