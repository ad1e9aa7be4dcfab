// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): init, sign-in, the "me" graph
// call and app events, only as the game's scripts call them. No Facebook is reachable here: the
// signed-in person is the test identity in the environment variables FB_TEST_ID, FB_TEST_NAME and
// FB_TEST_EMAIL, read at each call (an unset name gives "Test User <id>", an unset e-mail
// "<id>@facebook.test"). Without FB_TEST_ID the sign-in is cancelled. Callbacks are called at once,
// before the call returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PluginStubs;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        /// <summary>Null unless the call failed.</summary>
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        /// <summary>The token of the signed-in person, or null when nobody is signed in.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }

    public static class FB
    {
        const string TestIdVariable = "FB_TEST_ID";
        const string TestNameVariable = "FB_TEST_NAME";
        const string TestEmailVariable = "FB_TEST_EMAIL";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp()
        {
            if (!IsInitialized) { Debug.LogError("FB.ActivateApp: call FB.Init first"); return; }
            Debug.Log("Facebook: app activated");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            if (!IsInitialized) { Debug.LogError("FB.LogAppEvent: call FB.Init first"); return; }
            var line = new StringBuilder("Facebook app event: ").Append(logEvent);
            if (valueToSum.HasValue) line.Append(" value=").Append(valueToSum.Value.ToString(CultureInfo.InvariantCulture));
            if (parameters != null && parameters.Count > 0) line.Append(' ').Append(global::MiniJSON.jsonEncode(parameters));
            Debug.Log(line.ToString());
        }

        /// <summary>
        /// Signs in the test identity of FB_TEST_ID: the result carries an access token for that id.
        /// Without FB_TEST_ID the result is Cancelled and nobody is signed in.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Result result;
            if (!IsInitialized)
            {
                result = Result.Failed("FB.Init has not been called");
            }
            else
            {
                string id = Environment.GetEnvironmentVariable(TestIdVariable);
                if (string.IsNullOrEmpty(id))
                {
                    AccessToken.CurrentAccessToken = null;
                    result = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
                }
                else
                {
                    var token = new AccessToken("fbtest-" + id, id);
                    AccessToken.CurrentAccessToken = token;
                    var raw = new Hashtable { { "user_id", id }, { "access_token", token.TokenString } };
                    if (permissions != null) raw["granted_permissions"] = new List<string>(permissions);
                    result = new Result { AccessToken = token, RawResult = global::MiniJSON.jsonEncode(raw) };
                }
            }
            Debug.Log("Facebook: sign-in " + (result.Error != null ? "failed: " + result.Error : result.Cancelled ? "cancelled" : "as " + result.AccessToken.UserId));
            if (callback != null) callback(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// Graph call: only "me" (or "/me", with "?fields=a,b"; default fields id,name), answered
        /// with the signed-in test identity's id, name and email; other fields are left out.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Result result;
            AccessToken token = AccessToken.CurrentAccessToken;
            string path = query ?? "";
            string fields = "id,name";
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                foreach (string pair in path.Substring(q + 1).Split('&'))
                    if (pair.StartsWith("fields=", StringComparison.Ordinal)) fields = Uri.UnescapeDataString(pair.Substring(7));
                path = path.Substring(0, q);
            }
            path = path.Trim('/');

            if (!IsInitialized) result = Result.Failed("FB.Init has not been called");
            else if (token == null) result = Result.Failed("An active access token must be used to query information about the current user.");
            else if (path != "me" && path != token.UserId) result = Result.Failed("The Facebook stand-in answers only the graph path \"me\", not \"" + path + "\".");
            else
            {
                var me = new Dictionary<string, object>();
                foreach (string field in fields.Split(','))
                {
                    string value = FieldOf(field.Trim(), token.UserId);
                    if (value != null) me[field.Trim()] = value;
                }
                result = new Result { RawResult = global::MiniJSON.jsonEncode(me) };
            }
            if (callback != null) callback(result);
        }

        static string FieldOf(string field, string id)
        {
            switch (field)
            {
                case "id": return id;
                case "name":
                    string name = Environment.GetEnvironmentVariable(TestNameVariable);
                    return string.IsNullOrEmpty(name) ? "Test User " + id : name;
                case "email":
                    string email = Environment.GetEnvironmentVariable(TestEmailVariable);
                    return string.IsNullOrEmpty(email) ? id + "@facebook.test" : email;
                default: return null;
            }
        }

        sealed class Result : ILoginResult, IGraphResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public string RawResult { get; set; }
            public AccessToken AccessToken { get; set; }

            public static Result Failed(string error)
            {
                return new Result { Error = error, RawResult = "{\"error\":" + JsonText.Quote(error) + "}" };
            }
        }
    }
}
