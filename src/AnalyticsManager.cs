using UnityEngine;

/// <summary>
/// Game-side analytics entry for what the Widow.Analytics dispatchers do not cover: the user id
/// and store business events. Created on first use; it needs no object in the scene.
/// </summary>
public class AnalyticsManager
{
    private static AnalyticsManager _instance;

    public static AnalyticsManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AnalyticsManager();
            }
            return _instance;
        }
    }

    private AnalyticsManager() { }

    /// <summary>
    /// Passes the id to every analytics provider; an empty id marks a logged-out player.
    /// </summary>
    public void SetUserId(string userId)
    {
        Widow.Analytics.Analytics.SetUserId(userId);
    }

    /// <summary>
    /// A store purchase for GameAnalytics, amount in cents of the currency. No GameAnalytics SDK is
    /// present, so it is written as one log line; the receipt and signature are only reported as
    /// present or not.
    /// </summary>
    public void SendBusinessEvent(string currency, int amount, string itemType, string itemId, string receipt, string signature)
    {
        Debug.Log("GameAnalytics - Business event: currency=" + currency + ", amount=" + amount + ", itemType=" + itemType + ", itemId=" + itemId
            + ", receipt=" + (string.IsNullOrEmpty(receipt) ? "none" : "present") + ", signature=" + (string.IsNullOrEmpty(signature) ? "none" : "present"));
    }
}
