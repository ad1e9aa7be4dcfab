/*
 * Limits rewarded videos per placement by a minimum played-time gap and a per-day count. State
 * lives in PlayerPrefs under the placement id: shows today, the day they belong to, and the played
 * time of the last show. IsAvailable checks these and, when it grants a show, records it at once.
 */
using System;
using UnityEngine;

namespace Widow.Ads
{
    public class VideoRewardFrequencyCap
    {
        protected JSONObject json;

        protected string placementId;

        protected int dailyLimit;

        protected int timeBetweenAds;

        protected static string ACTUAL_AMOUNT_PREFS_KEY = "WAM - VideoRewardAdPlacement - FrequencyCap - DailyLimit - ActualAmount - ";
        protected static string ACTUAL_DAY_PREFS_KEY = "WAM - VideoRewardAdPlacement - FrequencyCap - DailyLimit - ActualDay - ";
        protected static string LAST_TIME_SHOW_PREFS_KEY = "WAM - VideoRewardAdPlacement - FrequencyCap - TimeBetweenAds - LastTimeShow - ";
        protected static string DAILY_LIMIT = "dailyLimit";
        protected static string TIME_BETWEEN_ADS = "timeBetweenAds";

        public VideoRewardFrequencyCap(string placementId, JSONObject json)
        {
            this.json = json;
            this.placementId = placementId;

            dailyLimit = this.json[DAILY_LIMIT].ToInt();
            timeBetweenAds = this.json[TIME_BETWEEN_ADS].ToInt();
            if(!PlayerPrefs.HasKey(ACTUAL_AMOUNT_PREFS_KEY + this.placementId) && !PlayerPrefs.HasKey(ACTUAL_DAY_PREFS_KEY + this.placementId) && !PlayerPrefs.HasKey(LAST_TIME_SHOW_PREFS_KEY + this.placementId))
            {
                PlayerPrefs.SetInt(ACTUAL_AMOUNT_PREFS_KEY + this.placementId, 0);
                // Days are stored as year*10000 + month*100 + day, so a later calendar day always
                // compares greater; e.g. month 3 day 7 gives the last four digits 0307.
                PlayerPrefs.SetInt(ACTUAL_DAY_PREFS_KEY + this.placementId, DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day);
                // A last-show time of 0 means the gap check passes once played time exceeds
                // timeBetweenAds.
                PlayerPrefs.SetFloat(LAST_TIME_SHOW_PREFS_KEY + this.placementId, 0);
            }
        }

        public JSONObject GetJson()
        {
            return json;
        }

        public int GetDailyLimit()
        {
            return dailyLimit;
        }

        public int GetTimeBetweenAds()
        {
            return timeBetweenAds;
        }

        public bool IsAvailable()
        {
            // Strictly greater is required: last show 100 and gap 30 fail at played time 130 and
            // pass at 131.
            if (PlayerPrefs.GetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId) + timeBetweenAds < PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME))
            {
                // On a new day this show is granted and the count restarts at 1 without comparing
                // against dailyLimit.
                if (PlayerPrefs.GetInt(ACTUAL_DAY_PREFS_KEY + placementId) < DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day)
                {
                    PlayerPrefs.SetInt(ACTUAL_AMOUNT_PREFS_KEY + placementId, 1);
                    PlayerPrefs.SetInt(ACTUAL_DAY_PREFS_KEY + placementId, DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day);
                    PlayerPrefs.SetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId, PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME));
                    return true;
                }else if (PlayerPrefs.GetInt(ACTUAL_DAY_PREFS_KEY + placementId) == DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day && PlayerPrefs.GetInt(ACTUAL_AMOUNT_PREFS_KEY + placementId) < dailyLimit)
                {
                    // Same day and under the limit: with dailyLimit 3, counts 1 and 2 grant a show
                    // and bump the count, while count 3 falls through to false.
                    PlayerPrefs.SetInt(ACTUAL_AMOUNT_PREFS_KEY + placementId, PlayerPrefs.GetInt(ACTUAL_AMOUNT_PREFS_KEY + placementId) + 1);
                    PlayerPrefs.SetFloat(LAST_TIME_SHOW_PREFS_KEY + placementId, PlayerPrefs.GetFloat(Ads.TOTAL_PLAYED_TIME));
                    return true;
                }
            }
            return false;
                
        }
    }
}
