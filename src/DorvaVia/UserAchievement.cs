/*
 * Links a user to an achievement by their two ids and converts that pair to and from a JSONObject.
 * The reader accepts two JSON shapes, chosen by the caller, while the writer always produces the
 * flat one with plain id strings.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Class that implements a UserAchievement
/// </summary>

namespace DorvaVia
{
    public class UserAchievement
    {
        public string userId, achievementId;

        public UserAchievement() { }

        public static UserAchievement CreateUserAchievementFromJson(JSONObject json, bool fromFind = false)
        {
            UserAchievement newUserAchievement = new UserAchievement();
            // fromFind selects the shape. When it is true, user and achievement are nested objects
            // and their id is taken, and a null achievement gives an empty id. When it is false,
            // both keys hold the ids directly and neither is null-checked.
            if(fromFind)
            {
                newUserAchievement.userId = FixJsonString(json["user"]["id"].ToString());
                newUserAchievement.achievementId = json["achievement"] == null ? string.Empty : FixJsonString(json["achievement"]["id"].ToString());
            }
            else
            {
                newUserAchievement.userId = FixJsonString(json["user"].ToString());
                newUserAchievement.achievementId = FixJsonString(json["achievement"].ToString());
            }

            return newUserAchievement;
        }

        /// <summary>
        /// Writes the flat shape, which the reader parses when fromFind is false.
        /// </summary>
        public JSONObject ConvertUserAchievementToJson()
        {
            JSONObject newUserAchievementJson = new JSONObject();
            newUserAchievementJson.AddField("user", userId);
            newUserAchievementJson.AddField("achievement", achievementId);

            return newUserAchievementJson;
        }

        /// <summary>
        /// Trims, then removes at most one leading and one trailing quote.
        /// </summary>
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
