/*
 * Converts a player account between a JSONObject and public fields. CreateUserFromJson requires
 * only id and email and gives every other missing string an empty value, a missing flag the
 * default false, and a missing role list an empty list. ConvertUserToJson writes those fields
 * back, and it also writes password, a fixed role and the oldPremiumUser array, which the reader
 * reads back as oldPremiumUserRoles.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Class that implements a User
/// </summary>

namespace DorvaVia
{
    public class User
    {
        public string id, email, firstName, lastName, nickName, gender, password, profilePicturePath, thumbnailPicturePath, ipAddress;
        public bool hasActiveSubscription;
        public List<string> oldPremiumUserRoles = new List<string>();

        public User() { }

        /// <summary>
        /// id and email are dereferenced with no check. hasActiveSubscription keeps the new
        /// instance's default false when absent; when present, bool.Parse needs true or false text.
        /// </summary>
        public static User CreateUserFromJson(JSONObject json)
        {
            User newUser = new User();
            newUser.id = FixJsonString(json["id"].ToString());
            newUser.email = FixJsonString(json["email"].ToString());
            newUser.firstName = json["firstName"] == null ? string.Empty : FixJsonString(json["firstName"].ToString());
            newUser.lastName = json["lastName"] == null ? string.Empty : FixJsonString(json["lastName"].ToString());
            newUser.nickName = json["nickName"] == null ? string.Empty : FixJsonString(json["nickName"].ToString());
            newUser.gender = json["gender"] == null ? string.Empty : FixJsonString(json["gender"].ToString());
            newUser.profilePicturePath = json["profilePicturePath"] == null ? string.Empty : FixJsonString(json["profilePicturePath"].ToString());
            newUser.thumbnailPicturePath = json["thumbnailPicturePath"] == null ? string.Empty : FixJsonString(json["thumbnailPicturePath"].ToString());
            newUser.ipAddress = json["ipAddress"] == null ? string.Empty : FixJsonString(json["ipAddress"].ToString());
            newUser.hasActiveSubscription = json["hasActiveSubscription"] == null ? newUser.hasActiveSubscription : bool.Parse(json["hasActiveSubscription"].ToString());

            // The list is rebuilt from the oldPremiumUser array, using ToStringUnquoted for each
            // element instead of FixJsonString. When the key is absent, the list is left empty,
            // not null.
            newUser.oldPremiumUserRoles = new List<string>();
            if (json["oldPremiumUser"] != null)
            {
                for (int i = 0; i < json["oldPremiumUser"].Count; i++)
                {
                    newUser.oldPremiumUserRoles.Add(json["oldPremiumUser"][i].ToStringUnquoted());
                }
            }

            return newUser;
        }

        public JSONObject ConvertUserToJson()
        {
            JSONObject jsonUser = new JSONObject();
            jsonUser.AddField("id", id);
            jsonUser.AddField("email", email);
            jsonUser.AddField("firstName", firstName);
            jsonUser.AddField("lastName", lastName);
            jsonUser.AddField("nickName", nickName);
            jsonUser.AddField("gender", gender);
            // password is written although CreateUserFromJson never reads it, so its value comes
            // only from code that sets the field directly.
            jsonUser.AddField("password", password);
            jsonUser.AddField("profilePicturePath", profilePicturePath);
            jsonUser.AddField("thumbnailPicturePath", thumbnailPicturePath);
            jsonUser.AddField("ipAddress", ipAddress);
            // role is not held in any field and is always written as Player.
            jsonUser.AddField("role", "Player");
            jsonUser.AddField("hasActiveSubscription", hasActiveSubscription);

            // The roles are written as a JSON array under the same key the reader iterates, so an
            // empty list yields an empty array.
            JSONObject oldUserRoles = new JSONObject(JSONObject.Type.ARRAY);
            foreach(string role in this.oldPremiumUserRoles)
            {
                oldUserRoles.Add(role);
            }
            jsonUser.AddField("oldPremiumUser", oldUserRoles);

            return jsonUser;
        }

        /// <summary>
        /// Trims, then removes at most one leading and one trailing quote; for example, ' "a" '
        /// becomes a.
        /// </summary>
        static string FixJsonString(string str)
        {
            string result = str.Trim();
            if(result.StartsWith("\""))
            {
                result = result.Remove(0, 1);
            }
            if(result.EndsWith("\""))
            {
                result = result.Remove(result.Length - 1, 1);
            }
            return result;
        }
    }
}
