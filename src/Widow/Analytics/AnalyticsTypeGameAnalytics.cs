using UnityEngine;

namespace Widow.Analytics
{
    /// <summary>
    /// GameAnalytics provider. No GameAnalytics SDK is present, so each event is written as one
    /// log line: "GameAnalytics - EventName: Key=value, ...".
    /// </summary>
    public class AnalyticsTypeGameAnalytics : AnalyticsType
    {
        protected string userId = string.Empty;

        protected override void SendEvent(string eventName, AnalyticsBuilder ab)
        {
            Debug.Log("GameAnalytics - " + eventName + ": " + (ab != null ? ab.ToString() : string.Empty) + (string.IsNullOrEmpty(userId) ? string.Empty : " (user " + userId + ")"));
        }

        public override void CustomEvent(string eventName, int count, string[] data)
        {
            Debug.Log("GameAnalytics - Custom " + eventName + ": count=" + count + (data != null ? ", data=" + string.Join(",", data) : string.Empty));
        }

        public override void SetUserId(string userId)
        {
            this.userId = userId ?? string.Empty;
        }
    }
}
