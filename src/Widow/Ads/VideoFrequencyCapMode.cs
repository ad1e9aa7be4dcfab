namespace Widow.Ads
{
    /// <summary>
    /// The config's "mode" number is cast to this enum, so the member order is the wire value:
    /// 0 seconds, 1 requests, 2 both, 3 either.
    /// </summary>
    public enum VideoFrequencyCapMode
    {
        EveryXSeconds,
        EveryXRequests,
        EveryXSecondsAndRequests,
        EveryXSecondsOrRequests
    }
}
