using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DorvaVia
{
    /// <summary>
    /// Coroutine-based client for the achievement backend. Every public request method returns at
    /// once, and its result arrives later through exactly one of the success or fail events for
    /// that call.
    /// </summary>
    public class AchievementServices : MonoBehaviour
    {
        /* DELEGATES */
        public delegate void OnAchievementCreatedDelegate(UserAchievement userAchievement);
        public event OnAchievementCreatedDelegate onAchievementCreated;
        public delegate void OnAchievementCreatedFailDelegate(string error);
        public event OnAchievementCreatedFailDelegate onAchievementCreatedFail;

        public delegate void OnGetAchievementsDelegate(List<Achievement> achievements);
        public event OnGetAchievementsDelegate onGetAchievements;
        public delegate void OnGetAchievementsFailDelegate(string error);
        public event OnGetAchievementsFailDelegate onGetAchievementsFail;

        public delegate void OnAchievementsFoundDelegate(List<UserAchievement> userAchievements);
        public event OnAchievementsFoundDelegate onAchievementsFound;
        public delegate void OnAchievementsFoundFailDelegate(string error);
        public event OnAchievementsFoundFailDelegate onAchievementsFoundFail;

        /* DEFINES */
        public const string BASE_URL = "https://users.service.example/";

        public const string CREATE_SERVICE      = "userachievement/create/";
        public const string GET_SERVICE         = "achievement?game=";
        public const string FIND_SERVICE        = "userachievement/find/";

        /* ATTRIBUTES */
        protected Dictionary<AchievementServicesCalls, Action<string, byte[]>> autoCalls;
        protected Dictionary<AchievementServicesCalls, Action<string>> errorCallbacks;

        /* METHODS */
        void Awake()
        {
            // These maps let ManageError restart or fail any call knowing only its enum value.
            autoCalls = new Dictionary<AchievementServicesCalls, Action<string, byte[]>>();
            autoCalls.Add(AchievementServicesCalls.CreateAchievementCall, (url, postData) => { StartCoroutine(this.CreateAchievementCall(url, postData)); });
            autoCalls.Add(AchievementServicesCalls.GetAchievementCall, (url, postData) => { StartCoroutine(this.GetAchievementCall(url, postData)); });
            autoCalls.Add(AchievementServicesCalls.FindAchievementCall, (url, postData) => { StartCoroutine(this.FindAchievementCall(url, postData)); });

            errorCallbacks = new Dictionary<AchievementServicesCalls, Action<string>>();
            errorCallbacks.Add(AchievementServicesCalls.CreateAchievementCall, error => { if (this.onAchievementCreatedFail != null) { onAchievementCreatedFail(error); } });
            errorCallbacks.Add(AchievementServicesCalls.GetAchievementCall, error => { if (this.onGetAchievementsFail != null) { onGetAchievementsFail(error); } });
            errorCallbacks.Add(AchievementServicesCalls.FindAchievementCall, error => { if (this.onAchievementsFoundFail != null) { onAchievementsFoundFail(error); } });
        }

        public void CreateAchievement(UserAchievement userAchievement)
        {
            // The body is the flat user achievement, {"user": id, "achievement": id}, as UTF-8
            // JSON; non-null postData makes WWW send a POST.
            autoCalls[AchievementServicesCalls.CreateAchievementCall](BASE_URL + CREATE_SERVICE, Encoding.UTF8.GetBytes(userAchievement.ConvertUserAchievementToJson().ToString()));
        }

        public void GetAchievements()
        {
            // Null postData makes WWW issue a GET for this game's achievements.
            autoCalls[AchievementServicesCalls.GetAchievementCall](BASE_URL + GET_SERVICE + ElvitroManager.instance.gameId, null);
        }

        public void FindAchievements(string userId, List<string> achievementIds)
        {
            JSONObject requestObject = new JSONObject();
            requestObject.AddField("user", userId);
            // Sent as an explicit array so an empty id list is [] rather than an empty object.
            JSONObject ids = new JSONObject(JSONObject.Type.ARRAY);
            foreach (string achievementId in achievementIds)
            {
                ids.Add(achievementId);
            }
            requestObject.AddField("achievements", ids);
            autoCalls[AchievementServicesCalls.FindAchievementCall](BASE_URL + FIND_SERVICE, Encoding.UTF8.GetBytes(requestObject.ToString()));
        }

        protected bool ManageError(AchievementServicesCalls achievementServicesCall, string errorMessage, WWW request, string url, byte[] postData = null)
        {
            // No WWW error means success: false tells the caller to parse the body.
            if (string.IsNullOrEmpty(request.error))
            {
                return false;
            }
            else
            {
                string status = ElvitroManager.GetStatus(request);
                // An expired token is replaced by the fresh one in the body and the same call is
                // reissued; only the retry's outcome raises an event.
                if (ElvitroManager.CheckExpiredToken(status))
                {
                    JSONObject jsonCheck = new JSONObject(request.text);
                    PlayerPrefs.SetString(ElvitroManager.TOKEN_PREFS_KEY, ElvitroManager.FixJsonString(jsonCheck["token"].ToString()));
                    autoCalls[achievementServicesCall](url, postData);
                }
                else {
                    Debug.LogError(errorMessage + status);
                    ElvitroManager.instance.CheckUnauthorized(status);
                    // Listeners get the STATUS line, e.g. "HTTP/1.1 500 Internal Server Error".
                    errorCallbacks[achievementServicesCall](status);
                }
                return true;
            }
        }

        protected IEnumerator CreateAchievementCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(AchievementServicesCalls.CreateAchievementCall, "Achievement Service - Create fail. Error: ", request, url, postData))
            {
                // The answer is the created record with plain ids.
                JSONObject json = new JSONObject(request.text);
                UserAchievement userAchievement = UserAchievement.CreateUserAchievementFromJson(json);
                if (onAchievementCreated != null) onAchievementCreated(userAchievement);
            }
        }

        protected IEnumerator GetAchievementCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(AchievementServicesCalls.GetAchievementCall, "Achievement Service - Get achievements fail. Error: ", request, url, postData))
            {
                JSONObject json = new JSONObject(request.text);
                List<Achievement> achievements = new List<Achievement>();
                // The response is a bare JSON array; an empty one still raises the success event.
                for (int i = 0; i < json.Count; i++)
                {
                    achievements.Add(Achievement.CreateAchievementFromJson(json[i]));
                }
                if (onGetAchievements != null) onGetAchievements(achievements);
            }
        }

        protected IEnumerator FindAchievementCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(AchievementServicesCalls.FindAchievementCall, "Achievement Service - Find fail. Error: ", request, url, postData))
            {
                JSONObject json = new JSONObject(request.text);
                List<UserAchievement> userAchievements = new List<UserAchievement>();
                // A bare array of found records, whose user and achievement are nested objects.
                for (int i = 0; i < json.Count; i++)
                {
                    userAchievements.Add(UserAchievement.CreateUserAchievementFromJson(json[i], true));
                }
                if (onAchievementsFound != null) onAchievementsFound(userAchievements);
            }
        }
    }
}
