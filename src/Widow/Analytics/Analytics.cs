/*
 * Sends each kind of game event to several analytics providers through one lazily created
 * singleton. The private constructor starts the Facebook SDK, builds the provider list in a fixed
 * order, and raises a creation event. Each static event method calls Get, so the first event call
 * builds the instance if Init has not already done so, then forwards its argument unchanged to
 * every provider in list order. CustomEvent is the one method that leaves a provider out.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace Widow.Analytics
{
    public class Analytics
    {
        /// <summary>
        /// Filled only in the constructor and never changed after, so it fixes both the set of
        /// providers and the order each event reaches them: Facebook, then ZENVOBEX, then
        /// GameAnalytics.
        /// </summary>
        private List<AnalyticsType> AnaliticsTypes;
        /// <summary>
        /// Stays null until the first Get or Init, which builds the instance; later calls return
        /// the same object for the rest of the run.
        /// </summary>
        private static Analytics instance = null;

        public delegate void OnAnalyticsInstanceCreatedAction();
        /// <summary>
        /// Static, so handlers can subscribe before any instance exists, and they stay attached for
        /// the whole run.
        /// </summary>
        public static event OnAnalyticsInstanceCreatedAction onAnalyticsInstanceCreated;

        /// <summary>
        /// Only forces the instance to be built, so Facebook setup and the creation event happen at
        /// a known point in startup rather than on the first event call.
        /// </summary>
        public static void Init()
        {
            Get();
        }
        /// <summary>
        /// Every static event method goes through here, so whichever call comes first pays the cost
        /// of building the instance and starting the Facebook SDK.
        /// </summary>
        public static Analytics Get()
        {
            if (instance == null)
                instance = new Analytics();
            return instance;
        }

        /// <summary>
        /// Private, so Get is the only way to make an instance and at most one is built per run.
        /// </summary>
        private Analytics()
        {
            AnaliticsTypes = new List<AnalyticsType>();

            // inicializamos el FB y en el onInit enviamos el evento
            if (FB.IsInitialized)
                FB.ActivateApp();
            else
                FB.Init(() =>
                {
                    // Runs only after the SDK reports that initialization has finished, which can
                    // be after the constructor returns and after providers have already started
                    // receiving events.
                    FB.ActivateApp();
                });

            // Adding a provider means constructing it here; its position in the list sets when it
            // receives each event relative to the others.
            AnalyticsType facebook = new AnalyticsTypeFacebook7_4();
            AnaliticsTypes.Add(facebook);

            AnalyticsType zenvobexTags = new AnalyticsTypeZENVOBEX();
            AnaliticsTypes.Add(zenvobexTags);

            AnalyticsType gameAnalytics = new AnalyticsTypeGameAnalytics();
            AnaliticsTypes.Add(gameAnalytics);

            // Fires only from the constructor, so only once per run; handlers added after the
            // first Get or Init never see it. The instance field is assigned first, so a handler
            // that sends an event or calls Get here gets this instance.
            instance = this;
            OnAnalyticsInstanceCreatedInternalEvent();

        }

        /// <summary>
        /// The null check is needed because a C# event with no subscribers is null, and invoking it
        /// would throw a NullReferenceException from the constructor.
        /// </summary>
        private void OnAnalyticsInstanceCreatedInternalEvent()
        {
            if (onAnalyticsInstanceCreated != null)
                onAnalyticsInstanceCreated();
        }

        public void SendIdentificationEvent()
        {
        }

        public void ExampleEvent()
        {
            Debug.LogError("Analytics - Iniciando el envio de example event.");
            Debug.LogError("Analytics - Seteo el customer ID in FacebookId.");

            Debug.LogError("Analytics - seteo el birth year.");

            Debug.LogError("Analytics - seteo el gender.");

            Debug.LogError("Analytics - envio el design event.");
        }

        /// <summary>
        /// The builder defaults to null here and in AppLaunch, and that null reaches each provider
        /// as is; no method in this class checks the builder for null.
        /// </summary>
        public static void AppInstall(AnalyticsBuilder ab = null)
        {
            // If a provider throws, the loop ends there and the providers after it in the list do
            // not receive this event; the same holds for every forwarding method below.
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.AppInstall(ab);
            }
        }

        public static void AppLaunch(AnalyticsBuilder ab = null)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.AppLaunch(ab);
            }
        }

        public static void RegistrationCompleted(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.RegistrationCompleted(ab);
            }
        }

        public static void RegistrationFail(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.RegistrationFail(ab);
            }
        }

        public static void TutorialCompleted(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.TutorialCompleted(ab);
            }
        }

        public static void LevelStarted(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.LevelStarted(ab);
            }
        }

        public static void LevelRestarted(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.LevelRestarted(ab);
            }
        }

        public static void LevelExited(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.LevelExited(ab);
            }
        }

        public static void LevelCompleted(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.LevelCompleted(ab);
            }
        }

        public static void LevelLost(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.LevelLost(ab);
            }
        }

        public static void LevelDuration(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.LevelDuration(ab);
            }
        }

        public static void PurchaseStart(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.PurchaseStart(ab);
            }
        }

        public static void PurchaseSuccess(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.PurchaseSuccess(ab);
            }
        }

        public static void PurchaseFail(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.PurchaseFail(ab);
            }
        }

        public static void SocialInvite(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.SocialInvite(ab);
            }
        }

        public static void SocialRequest(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.SocialRequest(ab);
            }
        }

        public static void SessionDuration(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.SessionDuration(ab);
            }
        }

        public static void SessionStart(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                // Logs each provider's ToString before forwarding, so the console shows which
                // providers were reached if one of them throws partway through.
                Debug.Log("Sending SessionStart TO: "+analyticsType);
                analyticsType.SessionStart(ab);
            }
        }

        public static void SessionEnd(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.SessionEnd(ab);
            }
        }

        public static void Error(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.Error(ab);
            }
        }

        public static void ButtonClicked(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.ButtonClicked(ab);
            }
        }

        public static void ItemUsed(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.ItemUsed(ab);
            }
        }

        public static void CurrencyChanged(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.CurrencyChanged(ab);
            }
        }

        public static void AdEvent(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.AdEvent(ab);
            }
        }

        public static void LogScreen(AnalyticsBuilder ab)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.LogScreen(ab);
            }
        }

        /// <summary>
        /// Unlike the other methods, this takes a name, a count and optional string data rather
        /// than a builder; data defaults to null and is passed on unchanged.
        /// </summary>
        public static void CustomEvent(string eventName, int count, string[] data = null)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                // The ZENVOBEX provider never receives custom events, though it still receives
                // every other event kind.
                if (!(analyticsType is AnalyticsTypeZENVOBEX))
                {
                    analyticsType.CustomEvent(eventName, count, data);
                }
            }
        }

        /// <summary>
        /// Sends the same id to every provider in list order, ZENVOBEX included; a provider that
        /// fails stops the id from reaching those after it.
        /// </summary>
        public static void SetUserId(string userId)
        {
            foreach (AnalyticsType analyticsType in Analytics.Get().AnaliticsTypes)
            {
                analyticsType.SetUserId(userId);
            }
        }
    }
}
