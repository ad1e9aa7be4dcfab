using System.Collections.Generic;
using UnityEngine;

namespace DorvaVia
{
    /// <summary>
    /// Hub of the backend services. The first access creates one persistent object that carries
    /// the user, tournament and achievement services, so callers never need one in the scene. It
    /// also holds what every service shares: the request headers with the stored token, the
    /// expired-token and unauthorized checks on the response STATUS line, and the game id.
    /// </summary>
    public class ElvitroManager : MonoBehaviour
    {
        /* DELEGATES */
        public delegate void OnUnauthorizedDelegate();
        /// <summary>
        /// Raised when a service answers 401. The stored token is already gone by then; listeners
        /// close the session.
        /// </summary>
        public event OnUnauthorizedDelegate onUnauthorized;

        /* DEFINES */
        public const string TOKEN_PREFS_KEY = "ElvitroToken";
        public const int UNAUTHORIZED_STATUS = 401;
        /// <summary>
        /// The status a service answers when the token has expired; the body then carries a fresh
        /// "token", and the services store it and send the same call again.
        /// </summary>
        public const int EXPIRED_TOKEN_STATUS = 498;

        /// <summary>
        /// This game's id on the tournament and achievement services.
        /// </summary>
        public string gameId = "2";

        /* ATTRIBUTES */
        private static ElvitroManager _instance;

        private UserServices userServicesComponent;
        private TournamentServices tournamentServicesComponent;
        private AchievementServices achievementServicesComponent;

        public static ElvitroManager instance
        {
            get
            {
                if (_instance == null)
                {
                    // AddComponent runs Awake at once, so the services are there on return.
                    new GameObject("ElvitroManager").AddComponent<ElvitroManager>();
                }
                return _instance;
            }
        }

        public static UserServices userServices
        {
            get { return instance.userServicesComponent; }
        }

        public static TournamentServices tournamentServices
        {
            get { return instance.tournamentServicesComponent; }
        }

        public static AchievementServices achievementServices
        {
            get { return instance.achievementServicesComponent; }
        }

        /* METHODS */
        void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);

            // The services live on this object, so their coroutines survive scene loads too.
            userServicesComponent = gameObject.AddComponent<UserServices>();
            tournamentServicesComponent = gameObject.AddComponent<TournamentServices>();
            achievementServicesComponent = gameObject.AddComponent<AchievementServices>();
        }

        /// <summary>
        /// Read again for every request, so a retry sends the token stored just before it. Without
        /// a stored token no Authorization header is sent.
        /// </summary>
        public static Dictionary<string, string> GetHeaders()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            string token = PlayerPrefs.GetString(TOKEN_PREFS_KEY);
            if (!string.IsNullOrEmpty(token))
            {
                headers.Add("Authorization", "Bearer " + token);
            }
            return headers;
        }

        /// <summary>
        /// The STATUS line of a failed request; without any answer (no connection, DNS failure)
        /// there is none, and the WWW error stands in for it.
        /// </summary>
        public static string GetStatus(WWW request)
        {
            return request.responseHeaders.ContainsKey("STATUS") ? request.responseHeaders["STATUS"] : request.error;
        }

        /// <summary>
        /// True when the STATUS line (for example "HTTP/1.1 498 Token Expired") carries the
        /// expired-token code.
        /// </summary>
        public static bool CheckExpiredToken(string status)
        {
            return GetStatusCode(status) == EXPIRED_TOKEN_STATUS;
        }

        /// <summary>
        /// On a 401 the stored token is dropped and onUnauthorized is raised; any other status is
        /// left to the caller's fail event.
        /// </summary>
        public void CheckUnauthorized(string status)
        {
            if (GetStatusCode(status) == UNAUTHORIZED_STATUS)
            {
                Debug.LogError("Elvitro - Unauthorized, closing the session.");
                PlayerPrefs.DeleteKey(TOKEN_PREFS_KEY);
                if (onUnauthorized != null)
                {
                    onUnauthorized();
                }
            }
        }

        /// <summary>
        /// Trims, then drops one quote from each end, so "\"abc\"" becomes abc.
        /// </summary>
        public static string FixJsonString(string str)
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

        /// <summary>
        /// The first three-digit word of the STATUS line, or 0 when there is none.
        /// </summary>
        private static int GetStatusCode(string status)
        {
            if (string.IsNullOrEmpty(status))
            {
                return 0;
            }
            foreach (string part in status.Split(' '))
            {
                int code;
                if (part.Length == 3 && int.TryParse(part, out code))
                {
                    return code;
                }
            }
            return 0;
        }
    }
}
