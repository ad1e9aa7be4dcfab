namespace Widow.Ads
{
    /// <summary>
    /// The config's "mode" number is cast to this enum, so the member order is the wire value,
    /// from 0 (EveryXSeconds) to 6 (EveryXRequestsOrSessions).
    /// </summary>
    public enum VideoInitialAdMode
    {
        EveryXSeconds,
        EveryXRequests,
        EveryXSessions,
        EveryXSecondsAndSessions,
        EveryXSecondsOrSessions,
        EveryXRequestsAndSessions,
        EveryXRequestsOrSessions
    }
}
