using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Class that implements an Achievement
/// </summary>

namespace DorvaVia
{
    /// <summary>
    /// One achievement the game defines on the server; AchievementManager maps its name to its id.
    /// </summary>
    public class Achievement
    {
        public string id, name;

        public Achievement() { }

        /// <summary>
        /// Both keys are required; a missing one makes the indexer return null and the ToString
        /// call throws.
        /// </summary>
        public static Achievement CreateAchievementFromJson(JSONObject json)
        {
            Achievement newAchievement = new Achievement();
            newAchievement.id = FixJsonString(json["id"].ToString());
            newAchievement.name = FixJsonString(json["name"].ToString());

            return newAchievement;
        }

        static string FixJsonString(string str)
        {
            string result = str.Trim();
            if (result.StartsWith("\""))
            {
                result = result.Remove(0, 1);
            }
            if (result.EndsWith("\""))
            {
                result = result.Remove(result.Length - 1, 1);
            }
            return result;
        }
    }
}
