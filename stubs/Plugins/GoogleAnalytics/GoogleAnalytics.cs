// Stand-in for the Google Analytics plugin (global GoogleAnalytics, its Client and
// GoogleAnalyticsHitType), as the game's scripts call them. No collector is reachable here: each
// hit sent is printed as one Debug.Log line.
using System.Collections.Generic;
using UnityEngine;

public enum GoogleAnalyticsHitType { EVENT }

public static class GoogleAnalytics
{
    static readonly GoogleAnalyticsClient client = new GoogleAnalyticsClient();

    public static GoogleAnalyticsClient Client { get { return client; } }

    public static void StartTracking()
    {
        Debug.Log("GoogleAnalytics: tracking started");
    }
}

/// <summary>Builds one hit at a time: CreateHit, then its fields, then Send.</summary>
public class GoogleAnalyticsClient
{
    GoogleAnalyticsHitType hitType;
    readonly List<string> fields = new List<string>();

    public void CreateHit(GoogleAnalyticsHitType type)
    {
        hitType = type;
        fields.Clear();
    }

    public void SetEventCategory(string category) { fields.Add("category=" + category); }
    public void SetEventAction(string action) { fields.Add("action=" + action); }
    public void SetEventLabel(string label) { fields.Add("label=" + label); }
    public void SetUserId(string userId) { fields.Add("userId=" + userId); }

    public void Send()
    {
        Debug.Log("GoogleAnalytics hit: " + hitType + " " + string.Join(" ", fields));
        fields.Clear();
    }
}
