/*
 * Converts a tournament record between a JSONObject and public string and bool fields, in both
 * directions. CreateTournamentFromJson reads every key and unquotes string values with
 * FixJsonString, while ConvertTournamentToJson writes the same key names back. Dates are kept as
 * the raw text found in the JSON and are never parsed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Class that implements a Tournament
/// </summary>

namespace DorvaVia
{
    public class Tournament
    {
        public string id, description, game, type;
        public bool auto;
        public string fromDate, toDate;
        public string createdAt, updatedAt;
        
        public Tournament() { }

        /// <summary>
        /// Every key is read without a null check. auto goes through bool.Parse, which accepts only
        /// true or false text in any case and throws FormatException on anything else, such as a
        /// quoted string value that still carries its quotes.
        /// </summary>
        public static Tournament CreateTournamentFromJson(JSONObject json)
        {
            Tournament newTournament = new Tournament();
            newTournament.id = FixJsonString(json["id"].ToString());
            newTournament.description = FixJsonString(json["description"].ToString());
            newTournament.game = FixJsonString(json["game"].ToString());
            newTournament.type = FixJsonString(json["type"].ToString());
            newTournament.auto = bool.Parse(json["auto"].ToString());
            newTournament.fromDate = FixJsonString(json["fromDate"].ToString());
            newTournament.toDate = FixJsonString(json["toDate"].ToString());
            newTournament.createdAt = FixJsonString(json["createdAt"].ToString());
            newTournament.updatedAt = FixJsonString(json["updatedAt"].ToString());

            return newTournament;
        }

        public JSONObject ConvertTournamentToJson()
        {
            JSONObject newTournamentJson = new JSONObject();
            newTournamentJson.AddField("id", id);
            newTournamentJson.AddField("description", description);
            newTournamentJson.AddField("game", game);
            newTournamentJson.AddField("type", type);
            // Auto is written as a JSON boolean, the unquoted text that bool.Parse reads back.
            newTournamentJson.AddField("auto", auto);
            newTournamentJson.AddField("fromDate", fromDate);
            newTournamentJson.AddField("toDate", toDate);
            newTournamentJson.AddField("createdAt", createdAt);
            newTournamentJson.AddField("updatedAt", updatedAt);

            return newTournamentJson;
        }

        /// <summary>
        /// Trims whitespace, then removes at most one leading and one trailing double quote, each
        /// tested separately. For example, ' "x" ' becomes x.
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
