/*
 * Tracks whether a placement's initial video ad may be shown, using a mode plus seconds, requests
 * and sessions thresholds from JSON. All counters live in PlayerPrefs keyed by placement id: a
 * last-show time, a request count, a session count and a flag marking the initial ad as still
 * pending. The constructor seeds these and counts a session. IsAvailable counts a request,
 * evaluates the mode, and on success clears the pending flag that IsFirstAd reports.
 */
using UnityEngine;

namespace Widow.Ads
{
    public class VideoInitialAd : MonoBehaviour
    {
        protected string placementId;

        protected static string LAST_TIME_SHOW_PREFS_KEY = "WAM - VideoAdPlacement - InitialAd - LastTimeShow - ";
        protected static string ACTUAL_REQUESTS_PREFS_KEY = "WAM - VideoAdPlacement - InitialAd - ActualRequests - ";
        protected static string ACTUAL_SESSIONS_PREFS_KEY = "WAM - VideoAdPlacement - InitialAd - ActualSessions - ";
        protected static string SHOW_INITIAL_AD = "WAM - VideoAdPlacement - InitialAd - ShowInitialAd - ";
        protected static string MODE = "mode";
        protected static string SECONDS = "seconds";
        protected static string REQUESTS = "requests";
        protected static string SESSIONS = "sessions";

        protected JSONObject json;
        protected VideoInitialAdMode initialAdMode;
        protected int seconds;
        protected int requests;
        protected int sessions;

        public VideoInitialAd (string placementId, JSONObject json)
        {
            this.placementId = placementId;

            this.json = json;
            this.initialAdMode = (VideoInitialAdMode) this.json[MODE].ToInt();
            this.seconds = this.json[SECONDS].ToInt();
            this.requests = this.json[REQUESTS].ToInt();
            this.sessions = this.json[SESSIONS].ToInt();
            // All three keys are seeded only when none exists; the last-show time becomes the
            // played time at that moment and the pending flag starts at 1.
            if(!PlayerPrefs.HasKey(LAST_TIME_SHOW_PREFS_KEY + this.placementId) && !PlayerPrefs.HasKey(ACTUAL_REQUESTS_PREFS_KEY + this.placementId) && !PlayerPrefs.HasKey(SHOW_INITIAL_AD + this.placementId))
            {
                PlayerPrefs.SetFloat(LAST_TIME_SHOW_PREFS_KEY + this.placementId, PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME));
                PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + this.placementId, 0);
                PlayerPrefs.SetInt(SHOW_INITIAL_AD + this.placementId, 1);
            }
            
            // The session count is 0 on the first construction and grows by one on each later one,
            // so the third construction stores 2.
            PlayerPrefs.SetInt(ACTUAL_SESSIONS_PREFS_KEY + this.placementId, PlayerPrefs.HasKey(ACTUAL_SESSIONS_PREFS_KEY + this.placementId) ? PlayerPrefs.GetInt(ACTUAL_SESSIONS_PREFS_KEY + this.placementId) + 1 : 0);
        }

        public JSONObject GetJson()
        {
            return json;
        }

        public VideoInitialAdMode GetInitialAdMode()
        {
            return initialAdMode;
        }

        public int GetSeconds()
        {
            return seconds;
        }

        public int GetRequests()
        {
            return requests;
        }

        public int GetSessions()
        {
            return sessions;
        }

        public bool IsFirstAd()
        {
            // True until IsAvailable first returns true for this placement; it also reads false if
            // the flag key was never written, since PlayerPrefs.GetInt then returns 0.
            return PlayerPrefs.GetInt(SHOW_INITIAL_AD + placementId) == 1;
        }

        public bool IsAvailable()
        {
            // The request is counted before the checks, so with requests 2 the first call sees 1
            // and fails and the second passes.
            PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId, PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) + 1);
            bool result = false;
            // Modes outside the listed cases leave result false.
            switch (initialAdMode)
            {
                case VideoInitialAdMode.EveryXSeconds:
                    // Nothing in this class moves the last-show time after seeding, so the
                    // interval is measured from the first run; e.g. seeded at 50 with seconds 120,
                    // this holds once played time reaches 170.
                    result = PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME) >= PlayerPrefs.GetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId) + GetSeconds();
                    break;
                case VideoInitialAdMode.EveryXRequests:
                    result = PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) >= GetRequests();
                    break;
                case VideoInitialAdMode.EveryXSessions:
                    result = PlayerPrefs.GetInt(ACTUAL_SESSIONS_PREFS_KEY + placementId) >= GetSessions();
                    break;
                case VideoInitialAdMode.EveryXSecondsAndSessions:
                    result = PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME) >= PlayerPrefs.GetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId) + GetSeconds() && PlayerPrefs.GetInt(ACTUAL_SESSIONS_PREFS_KEY + placementId) >= GetSessions();
                    break;
                case VideoInitialAdMode.EveryXSecondsOrSessions:
                    result = PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME) >= PlayerPrefs.GetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId) + GetSeconds() || PlayerPrefs.GetInt(ACTUAL_SESSIONS_PREFS_KEY + placementId) >= GetSessions();
                    break;
                case VideoInitialAdMode.EveryXRequestsAndSessions:
                    result = PlayerPrefs.GetInt(ACTUAL_SESSIONS_PREFS_KEY + placementId) >= GetSessions() && PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) >= GetRequests();
                    break;
                case VideoInitialAdMode.EveryXRequestsOrSessions:
                    result = PlayerPrefs.GetInt(ACTUAL_SESSIONS_PREFS_KEY + placementId) >= GetSessions() || PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) >= GetRequests();
                    break;
            }
            // A true result clears only the pending flag; the request and session counts are not
            // reset, so once a threshold is met it stays met on later calls.
            if (result)
            {
                PlayerPrefs.SetInt(SHOW_INITIAL_AD + placementId, 0);
            }
            return result;
        }
    }
}
