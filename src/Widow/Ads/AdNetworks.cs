namespace Widow.Ads
{
    /// <summary>
    /// Ad networks a placement's priority list may name. None stands for a name no network here
    /// answers to, and is what a video callback reports when no network showed anything.
    /// </summary>
    public enum AdNetworks
    {
        None,
        AudienceNetwork
    }
}
