using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Class that implements a PlayerInRanking
/// </summary>

namespace DorvaVia
{
    /// <summary>
    /// One row of a tournament ranking. Only the user's id is read; callers fetch the rest of the
    /// user with FindUser.
    /// </summary>
    public class PlayerInRanking
    {
        public User user;
        public string position, accumulatedPoints;

        public PlayerInRanking() { }

        /// <summary>
        /// The user is required; position and points may be absent and then
        /// become empty strings.
        /// </summary>
        public static PlayerInRanking CreatePlayerInRankingFromJson(JSONObject json)
        {
            PlayerInRanking newPlayerInRanking = new PlayerInRanking();
            newPlayerInRanking.user = new User();
            // The user is an object carrying its id; a bare id string is taken as well.
            newPlayerInRanking.user.id = FixJsonString((json["user"]["id"] ?? json["user"]).ToString());
            newPlayerInRanking.position = json["position"] == null ? string.Empty : FixJsonString(json["position"].ToString());
            newPlayerInRanking.accumulatedPoints = json["accumulatedPoints"] == null ? string.Empty : FixJsonString(json["accumulatedPoints"].ToString());

            return newPlayerInRanking;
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
