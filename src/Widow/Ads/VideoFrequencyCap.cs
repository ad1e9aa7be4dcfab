/*
 * Decides whether a video placement may show an ad now, from a cap mode, a seconds interval and a
 * request threshold read from JSON. Progress is measured against the float stored under
 * Ads.TOTAL_PLAYED_TIME and a per-call request counter. With sessionReset set, the last-show time
 * and counter live only in this object's fields; otherwise they live in PlayerPrefs under keys
 * suffixed with the placement id, so they carry across runs. IsAvailable both checks and records:
 * each call may bump the counter, and a true result resets the state as if an ad was shown.
 */
using UnityEngine;

namespace Widow.Ads
{ 
    public class VideoFrequencyCap
    {
        protected JSONObject json;

        protected string placementId;

        protected bool sessionReset;

        protected VideoFrequencyCapMode frequencyCapMode;
        protected int seconds;
        protected int requests;

        /// <summary>
        /// Key prefixes; the placement id is appended so each placement keeps its own last-show
        /// time and request count.
        /// </summary>
        protected static string LAST_TIME_SHOW_PREFS_KEY = "WAM - VideoAdPlacement - FrequencyCap - LastTimeShow - ";
        protected static string ACTUAL_REQUESTS_PREFS_KEY = "WAM - VideoAdPlacement - FrequencyCap - ActualRequests - ";
        /// <summary>
        /// Working copies used only when sessionReset is set; otherwise the PlayerPrefs entries
        /// hold this state.
        /// </summary>
        protected float lastTimeShow;
        protected int actualRequests;

        protected static string SESSION_RESET = "sessionReset";
        protected static string MODE = "mode";
        protected static string SECONDS = "seconds";
        protected static string REQUESTS = "requests";

        public VideoFrequencyCap(string placementId, JSONObject json)
        {
            this.placementId = placementId;
            this.json = json;

            sessionReset = this.json[SESSION_RESET].ToBool();
            // The JSON integer is cast straight to the enum; a value matching no case makes
            // IsAvailable fall to its default and return false.
            frequencyCapMode = (VideoFrequencyCapMode)this.json[MODE].ToInt();
            seconds = this.json[SECONDS].ToInt();
            requests = this.json[REQUESTS].ToInt();
            // In session mode the timer starts from the played time at construction and the
            // counter at zero, and PlayerPrefs is not touched.
            if (sessionReset)
            {
                lastTimeShow = PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME);
                actualRequests = 0;
            }else if (!PlayerPrefs.HasKey(LAST_TIME_SHOW_PREFS_KEY + this.placementId) && !PlayerPrefs.HasKey(ACTUAL_REQUESTS_PREFS_KEY + this.placementId))
            {
                // Seeds the persisted state only when neither key exists, so values from earlier
                // runs survive a new construction.
                PlayerPrefs.SetFloat(LAST_TIME_SHOW_PREFS_KEY + this.placementId, PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME));
                PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + this.placementId, 0);
            }
        }

        public JSONObject GetJson()
        {
            return json;
        }

        public bool GetSessionReset()
        {
            return sessionReset;
        }

        public VideoFrequencyCapMode GetMode()
        {
            return frequencyCapMode;
        }

        public int GetSeconds()
        {
            return seconds;
        }
        
        public int GetRequests()
        {
            return requests;
        }

        public bool IsAvailable()  
        {
            switch (frequencyCapMode)
            {
                case VideoFrequencyCapMode.EveryXSeconds:
                    // Example: last show at 100 with seconds 60; played time 159 returns false and
                    // 160 returns true. No requests are counted in this mode.
                    if (PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME) >= (!sessionReset ? PlayerPrefs.GetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId) : lastTimeShow) + GetSeconds()) 
                    {
                        // The new last-show time is the total played time the check above reads.
                        if (sessionReset)
                        {
                            lastTimeShow = PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME);
                        }
                        else
                        {
                            PlayerPrefs.SetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId, PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME));
                        }
                        
                        return true;
                    }else
                    {
                        return false;
                    }
                case VideoFrequencyCapMode.EveryXRequests:
                    // The request is counted before the comparison, so with requests 3 the first
                    // two calls return false and the third returns true and resets the count to
                    // zero; requests of 0 or 1 make every call true.
                    if (sessionReset)
                    {
                        actualRequests++;
                    }
                    else
                    {
                        PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId, PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) + 1);
                    }
                    
                    // In persisted mode the incremented value is read back from PlayerPrefs rather
                    // than kept in a field.
                    if (GetRequests() <= (!sessionReset ? PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) : actualRequests)) 
                    {
                        if (sessionReset)
                        {
                            actualRequests = 0;
                        }
                        else
                        {
                            PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId, 0);
                        }
                        return true;
                    }else
                    {
                        return false;
                    }
                case VideoFrequencyCapMode.EveryXSecondsAndRequests:
                    // Counted on every call, even when the time check below fails, so the count
                    // can exceed requests while waiting for the interval; both conditions must
                    // hold and both are reset together.
                    if (sessionReset)
                    {
                        actualRequests++;
                    }
                    else
                    {
                        PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId, PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) + 1);
                    }
                    if (PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME) >= (!sessionReset ? PlayerPrefs.GetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId) : lastTimeShow) + GetSeconds()) 
                    {                        
                        if (GetRequests() <= (!sessionReset ? PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) : actualRequests))
                        {
                            if (sessionReset)
                            {
                                // Like EveryXSeconds, these modes store the global played time
                                // as the last-show time.
                                lastTimeShow = PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME);
                                actualRequests = 0;
                            }
                            else
                            {
                                PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId, 0);
                                PlayerPrefs.SetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId, PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME));
                            }
                            return true;
                        }
                    }
                    return false;
                case VideoFrequencyCapMode.EveryXSecondsOrRequests:
                    // Either the interval or the request count suffices; a true result resets
                    // both, so whichever limit triggers also restarts the other.
                    if (sessionReset)
                    {
                        actualRequests++;
                    }
                    else
                    {
                        PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId, PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) + 1);
                    }
                    if (PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME) >= (!sessionReset ? PlayerPrefs.GetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId) : lastTimeShow) + GetSeconds() || GetRequests() <= (!sessionReset ? PlayerPrefs.GetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId) : actualRequests))
                    {
                        if (sessionReset)
                        {
                            lastTimeShow = PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME);
                            actualRequests = 0;
                        }
                        else
                        {
                            PlayerPrefs.SetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId, PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME));
                            PlayerPrefs.SetInt(ACTUAL_REQUESTS_PREFS_KEY + placementId, 0);
                        }
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }
    }
}
