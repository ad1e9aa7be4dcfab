using UnityEngine;

namespace Widow.Analytics
{
    /// <summary>
    /// The maker's own tags provider. It posts nowhere: each event is written as one log line,
    /// "ZENVOBEX - EventName: Key=value, ...", with the user id once one is set. Analytics never
    /// sends it custom events.
    /// </summary>
    public class AnalyticsTypeZENVOBEX : AnalyticsType
    {
        protected string userId = string.Empty;

        protected override void SendEvent(string eventName, AnalyticsBuilder ab)
        {
            Debug.Log("ZENVOBEX - " + eventName + ": " + (ab != null ? ab.ToString() : string.Empty) + (string.IsNullOrEmpty(userId) ? string.Empty : " (user " + userId + ")"));
        }

        public override void CustomEvent(string eventName, int count, string[] data)
        {
        }

        public override void SetUserId(string userId)
        {
            this.userId = userId ?? string.Empty;
        }
    }
}
