// Stand-in for Facebook Audience Network's NativeAd and AdSettings (namespace AudienceNetwork), as
// the game's scripts use them. No ad network is reachable here: every LoadAd answers, on a later
// frame, with NativeAdDidFailWithError("No fill"); an ad is never valid, so it is never shown.
using System;
using System.Collections;
using System.Collections.Generic;
using PluginStubs;
using UnityEngine;
using UnityEngine.UI;

namespace AudienceNetwork
{
    public class NativeAd : IDisposable
    {
        readonly string placementId;

        public NativeAd(string placementId)
        {
            this.placementId = placementId;
        }

        public string name;

        public Action NativeAdDidLoad;
        public Action<string> NativeAdDidFailWithError;
        public Action NativeAdWillLogImpression;
        public Action NativeAdDidClick;

        bool disposed;

        // The ad's content: never filled here, since no ad loads.
        public string Title { get; private set; }
        public string SocialContext { get; private set; }
        public string CallToAction { get; private set; }
        public string IconImageURL { get; private set; }
        public string CoverImageURL { get; private set; }
        public Sprite IconImage { get; private set; }
        public Sprite CoverImage { get; private set; }

        /// <summary>False: no ad ever loads here.</summary>
        public bool IsValid()
        {
            return false;
        }

        public void RegisterGameObjectForImpression(GameObject gameObject, Button[] clickableButtons)
        {
        }

        public void LoadAd()
        {
            MainThread.EnsureRunner();
            MainThread.Post(() =>
            {
                if (disposed) return;
                Debug.Log("AudienceNetwork: no ad for placement " + placementId + " (no fill)");
                if (NativeAdDidFailWithError != null) NativeAdDidFailWithError("No fill");
            });
        }

        public void ExternalLogImpression()
        {
        }

        public IEnumerator LoadIconImage(string url)
        {
            yield break;
        }

        public IEnumerator LoadCoverImage(string url)
        {
            yield break;
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public static class AdSettings
    {
        /// <summary>Noted only: there are no ads, test or real.</summary>
        public static void AddTestDevice(string deviceID)
        {
        }
    }
}
