/*
 * Wraps a remote user service for a Unity scene. Each public method builds a JSON body or a query
 * string and passes it to a coroutine. The coroutine sends it with WWW and ElvitroManager's
 * headers, then raises a matching success or fail event. Awake fills two tables keyed by
 * UserServicesCalls: one starts the coroutine for a call and one raises its fail event, so Awake
 * must run before any public method is used. Most coroutines hand errors to ManageError. On an
 * expired-token status, ManageError stores the token from the response body in PlayerPrefs and
 * restarts the same call through the table. FindCall and ResetPasswordCall repeat that logic
 * inline so they can pass their own fail arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DorvaVia
{
    /// <summary>
    /// Subscribe to the success and fail events before calling a request method. Events are raised
    /// from a coroutine after the response arrives, so handlers run in a later frame than the call
    /// that started the request, and a request whose token was refreshed reports only through its
    /// retry.
    /// </summary>
    public class UserServices : MonoBehaviour
    {
        /* DELEGATES */
        public delegate void OnAuthSuccessfullDelegate(User user, string code);
        /// <summary>
        /// Shared by Auth and AuthFacebook, which both go through AuthCall. The second argument is
        /// the body's "code" field after FixJsonString.
        /// </summary>
        public event OnAuthSuccessfullDelegate onAuthSuccessfull;
        public delegate void OnAuthFailDelegate(string error);
        public event OnAuthFailDelegate onAuthFail;

        public delegate void OnCreateSuccessfullDelegate(User user, string code);
        public event OnCreateSuccessfullDelegate onCreateSuccessfull;
        public delegate void OnCreateFailDelegate(string error);
        public event OnCreateFailDelegate onCreateFail;

        public delegate void OnUpdateSuccessfullDelegate(User User);
        public event OnUpdateSuccessfullDelegate onUpdateSuccessfull;
        public delegate void OnUpdateFailDelegate(string error);
        public event OnUpdateFailDelegate onUpdateFail;

        public delegate void OnDeleteSuccessfullDelegate();
        public event OnDeleteSuccessfullDelegate onDeleteSuccessfull;
        public delegate void OnDeleteFailDelegate(string error);
        public event OnDeleteFailDelegate onDeleteFail;

        public delegate void OnFindSuccessfullDelegate(User user);
        public event OnFindSuccessfullDelegate onFindSuccessfull;
        /// <summary>
        /// The id argument is the one passed to FindUser. A find started through the autoCalls
        /// table reports null here, because that entry starts FindCall with a null id.
        /// </summary>
        public delegate void OnFindFailDelegate(string error, string id);
        public event OnFindFailDelegate onFindFail;

        public delegate void OnResetPasswordFailDelegate(string error);
        public event OnResetPasswordFailDelegate onResetPasswordFail;
        public delegate void OnResetPasswordSuccessDelegate(string message);
        public event OnResetPasswordSuccessDelegate onResetPasswordSuccess;

        public delegate void OnCreateSubscriptionFailDelegate(string error);
        public event OnCreateSubscriptionFailDelegate onCreateSubscriptionFail;
        public delegate void OnCreateSubscriptionSuccessDelegate();
        public event OnCreateSubscriptionSuccessDelegate onCreateSubscriptionSuccess;

        public delegate void OnHasActiveSubscriptonFailDelegate(string error);
        public event OnHasActiveSubscriptonFailDelegate onHasActiveSubscriptionFail;
        public delegate void OnHasActiveSubscriptionSuccessDelegate(bool hasActiveSubscription);
        public event OnHasActiveSubscriptionSuccessDelegate onHasActiveSubscriptionSuccess;

        public delegate void OnCurrentSubscriptionFailDelegate(string error);
        public event OnCurrentSubscriptionFailDelegate onCurrentSubscriptionFail;
        public delegate void OnCurrentSubscriptionSuccessDelegate(List<Subscription> currentSubscription);
        public event OnCurrentSubscriptionSuccessDelegate onCurrentSubscriptionSuccess;

        /* DEFINES */
        public const string BASE_URL = "https://users.service.example/";

        /// <summary>
        /// Each path is appended to BASE_URL. The last two end in "userId=", so the id is joined on
        /// as-is: id "42" gives BASE_URL + "user/hasactivesubscription?userId=42".
        /// </summary>
        public const string AUTH_SERVICE                = "auth/";
        public const string AUTH_FACEBOOK_SERVICE       = "auth/facebook/";
        public const string CREATE_SERVICE              = "user/create/";
        public const string UPDATE_SERVICE              = "user/update/";
        public const string DELETE_SERVICE              = "user/destroy/";
        /// <summary>
        /// The id becomes the last path segment, so FindUser("42") requests BASE_URL + "user/42".
        /// </summary>
        public const string FIND_SERVICE                = "user/";
        public const string RESET_SERVICE               = "user/resetpassword";
        public const string CREATE_SUBSCRIPTION         = "subscription/create";
        public const string HAS_ACTIVE_SUBSCRIPTION     = "user/hasactivesubscription?userId=";      
        public const string CURRENT_SUBSCRIPTION        = "user/currentsubscriptions?userId=";    

        /* ATTRIBUTES */
        protected Dictionary<UserServicesCalls, Action<string, byte[]>> autoCalls;
        /// <summary>
        /// ManageError indexes both autoCalls and errorCallbacks with the same key. Any key it is
        /// given must be in both, and Awake adds the same nine keys to each, so a new call type
        /// needs entries in both.
        /// </summary>
        protected Dictionary<UserServicesCalls, Action<string>> errorCallbacks;

        /* METHODS */
        void Awake()
        {
            // Each lambda captures only its url and postData arguments. That lets ManageError
            // re-send an identical request by key without knowing which coroutine the call uses.
            autoCalls = new Dictionary<UserServicesCalls, Action<string, byte[]>>();
            autoCalls.Add(UserServicesCalls.AuthCall, (url, postData) => { StartCoroutine(this.AuthCall(url, postData)); });
            autoCalls.Add(UserServicesCalls.CreateCall, (url, postData) => { StartCoroutine(this.CreateCall(url, postData)); });
            autoCalls.Add(UserServicesCalls.UpdateCall, (url, postData) => { StartCoroutine(this.UpdateCall(url, postData)); });
            autoCalls.Add(UserServicesCalls.DeleteCall, (url, postData) => { StartCoroutine(this.DeleteCall(url, postData)); });
            // Unlike FindUser, this entry has no id to pass, so failures from it reach onFindFail
            // with a null id.
            autoCalls.Add(UserServicesCalls.FindCall, (url, postData) => { StartCoroutine(this.FindCall(null, url, postData)); });
            autoCalls.Add(UserServicesCalls.ResetPasswordCall, (url, postData) => { StartCoroutine(this.ResetPasswordCall(url, postData)); });
            autoCalls.Add(UserServicesCalls.CreateSubsctiptionCall, (url, postData) => { StartCoroutine(this.CreateSubscriptionCall(url, postData)); });
            autoCalls.Add(UserServicesCalls.HasActiveSubscriptionCall, (url, postData) => { StartCoroutine(this.HasActiveSubscriptionCall(url, postData)); });
            autoCalls.Add(UserServicesCalls.CurrentSubscriptionCall, (url, postData) => { StartCoroutine(this.CurrentSubscriptionCall(url, postData)); });

            // Every fail lambda checks for subscribers first, because invoking an event with no
            // handlers throws a NullReferenceException.
            errorCallbacks = new Dictionary<UserServicesCalls, Action<string>>();
            errorCallbacks.Add(UserServicesCalls.AuthCall, error => { if (this.onAuthFail != null) { onAuthFail(error); } });
            errorCallbacks.Add(UserServicesCalls.CreateCall, error => { if (this.onCreateFail != null) { onCreateFail(error); } });
            errorCallbacks.Add(UserServicesCalls.UpdateCall, error => { if (this.onUpdateFail != null) { onUpdateFail(error); } });
            errorCallbacks.Add(UserServicesCalls.DeleteCall, error => { if (this.onDeleteFail != null) { onDeleteFail(error); } });
            errorCallbacks.Add(UserServicesCalls.FindCall, error => { if (this.onFindFail != null) { onFindFail(error, null); } });
            errorCallbacks.Add(UserServicesCalls.ResetPasswordCall, error => { if (this.onResetPasswordFail != null) { onResetPasswordFail(error); } });
            errorCallbacks.Add(UserServicesCalls.CreateSubsctiptionCall, error => { if (this.onCreateSubscriptionFail != null) { onCreateSubscriptionFail(error); } });
            errorCallbacks.Add(UserServicesCalls.HasActiveSubscriptionCall, error => { if (this.onHasActiveSubscriptionFail != null) { onHasActiveSubscriptionFail(error); } });
            errorCallbacks.Add(UserServicesCalls.CurrentSubscriptionCall, error => { if (this.onCurrentSubscriptionFail != null) { onCurrentSubscriptionFail(error); } });
        }

        /// <summary>
        /// The credentials go as a UTF-8 JSON body. A non-null postData makes WWW send a POST.
        /// </summary>
        public void Auth(string email, string password)
        {
            JSONObject requestObject = new JSONObject();
            requestObject.AddField("email", email);
            requestObject.AddField("password", password);
            autoCalls[UserServicesCalls.AuthCall](BASE_URL + AUTH_SERVICE, Encoding.UTF8.GetBytes(requestObject.ToString()));
        }

        /// <summary>
        /// Uses the same AuthCall coroutine and events as Auth, only with a different path. The
        /// role is fixed to "Player", and both picture paths are built from fbId with fixed sizes:
        /// 179x222 for the profile and 80x80 for the thumbnail.
        /// </summary>
        public void AuthFacebook(String fbId, String fbAccessToken, String email, String nickName)
        {
            JSONObject requestObject = new JSONObject();
            requestObject.AddField("fb_id", fbId);
            requestObject.AddField("fb_access_token", fbAccessToken);
            requestObject.AddField("email", email);
            requestObject.AddField("role", "Player");
            requestObject.AddField("profilePicturePath", "https://graph.facebook.com/" + fbId + "/picture?width=179&height=222");
            requestObject.AddField("thumbnailPicturePath", "https://graph.facebook.com/" + fbId + "/picture?width=80&height=80");
            requestObject.AddField("nickName", nickName);
            // The address comes from Unity's Network.player.externalIP at the moment of the call.
            requestObject.AddField("ipAddress", Network.player.externalIP);
            Debug.Log("Auth Facebook: " + fbId);
            autoCalls[UserServicesCalls.AuthCall](BASE_URL + AUTH_FACEBOOK_SERVICE, Encoding.UTF8.GetBytes(requestObject.ToString()));
        }

        /// <summary>
        /// The user's JSON is sent as the whole body, while UpdateUser and DeleteUser nest it under
        /// a "user" field.
        /// </summary>
        public void CreateUser(User user)
        {
            autoCalls[UserServicesCalls.CreateCall](BASE_URL + CREATE_SERVICE, Encoding.UTF8.GetBytes(user.ConvertUserToJson().ToString()));
        }

        /// <summary>
        /// The body is {"user": ...}, and UpdateCall raises onUpdateSuccessfull with the user the
        /// service returns, not the one passed in.
        /// </summary>
        public void UpdateUser(User user)
        {
            JSONObject requestObject = new JSONObject();
            requestObject.AddField("user", user.ConvertUserToJson());
            autoCalls[UserServicesCalls.UpdateCall](BASE_URL + UPDATE_SERVICE, Encoding.UTF8.GetBytes(requestObject.ToString()));
        }

        public void DeleteUser(User user)
        {
            JSONObject requestObject = new JSONObject();
            requestObject.AddField("user", user.ConvertUserToJson());
            autoCalls[UserServicesCalls.DeleteCall](BASE_URL + DELETE_SERVICE, Encoding.UTF8.GetBytes(requestObject.ToString()));
        }

        /// <summary>
        /// Starts FindCall directly rather than through autoCalls so the id reaches onFindFail. No
        /// post data is given, so the request is a GET.
        /// </summary>
        public void FindUser(String id)
        {
            StartCoroutine(FindCall(id, BASE_URL + FIND_SERVICE + id));
        }

        public void ResetPassword(String email)
        {
            JSONObject requestObject = new JSONObject();
            requestObject.AddField("email", email);
            autoCalls[UserServicesCalls.ResetPasswordCall](BASE_URL + RESET_SERVICE, Encoding.UTF8.GetBytes(requestObject.ToString()));
        }

        public void CreateSubscription(Subscription subscription)
        {
            autoCalls[UserServicesCalls.CreateSubsctiptionCall](BASE_URL + CREATE_SUBSCRIPTION, Encoding.UTF8.GetBytes(subscription.ConvertSubscriptionToJson().ToString()));
        }

        /// <summary>
        /// A null postData makes this a GET, so the id travels only in the query string.
        /// </summary>
        public void HasActiveSubscription(String id)
        {
            autoCalls[UserServicesCalls.HasActiveSubscriptionCall](BASE_URL + HAS_ACTIVE_SUBSCRIPTION + id, null);
        }

        public void CurrentSubscription(String id)
        {
            autoCalls[UserServicesCalls.CurrentSubscriptionCall](BASE_URL + CURRENT_SUBSCRIPTION + id, null);
        }

        /// <summary>
        /// Returns false only when WWW reports no error, which tells the caller to parse the body.
        /// It returns true both after a token-refresh retry and after raising a fail event, so the
        /// caller must skip parsing either way.
        /// </summary>
        protected bool ManageError(UserServicesCalls userServiceCall, string errorMessage, WWW request, string url, byte[] postData = null)
        {
            if (string.IsNullOrEmpty(request.error))
            {
                return false;
            }
            else
            {
                string status = ElvitroManager.GetStatus(request);
                // Only the expired-token status is retried. Every other status, including a
                // missing response, falls through to logging and the fail event.
                if (ElvitroManager.CheckExpiredToken(status))
                {
                    // The expired-token response body must carry a "token" field. It is written
                    // under TOKEN_PREFS_KEY before the retry starts.
                    JSONObject jsonCheck = new JSONObject(request.text);
                    PlayerPrefs.SetString(ElvitroManager.TOKEN_PREFS_KEY, ElvitroManager.FixJsonString(jsonCheck["token"].ToString()));
                    // Starts a fresh coroutine with the same url and postData while the current
                    // one ends. The retry runs its own ManageError check, so another expired-token
                    // status refreshes and retries again.
                    autoCalls[userServiceCall](url, postData);
                }
                else {
                    Debug.LogError(errorMessage + status);
                    // ElvitroManager.instance gets to react to the status before the fail event is
                    // raised.
                    ElvitroManager.instance.CheckUnauthorized(status);
                    // Listeners get the raw STATUS header line (request.error when no response came)
                    // as the error string, not a message taken from the body.
                    errorCallbacks[userServiceCall](status);
                }
                return true;
            }
        }

        protected IEnumerator AuthCall(string url, byte[] postData = null)
        {
            // Every coroutine follows the same pattern. It builds the request with headers from
            // ElvitroManager.GetHeaders(), and the yield waits until WWW has finished before the
            // response is read.
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(UserServicesCalls.AuthCall, "User Service - Auth fail. Error: ", request, url, postData))
            {
                JSONObject json = new JSONObject(request.text);
                User user = User.CreateUserFromJson(json["user"]);
                // hasActiveSubscription is optional. When present, its text must read true or
                // false for bool.Parse, or a FormatException ends the coroutine before any event
                // is raised.
                if (json["hasActiveSubscription"] != null)
                {
                    user.hasActiveSubscription = bool.Parse(json["hasActiveSubscription"].ToString());
                }
                if (json["oldPremiumUser"] != null)
                {
                    // The role list is created only when the body has "oldPremiumUser". Otherwise
                    // it keeps whatever CreateUserFromJson left there.
                    user.oldPremiumUserRoles = new List<string>();
                    for (int i = 0; i < json["oldPremiumUser"].Count; i++)
                    {
                        // ToStringUnquoted stores each role without JSON quotes. For example, an
                        // element "gold" is added as gold.
                        user.oldPremiumUserRoles.Add(json["oldPremiumUser"][i].ToStringUnquoted());
                    }
                }
                // The new token is saved before onAuthSuccessfull fires, so handlers that start
                // further requests already find it in PlayerPrefs.
                PlayerPrefs.SetString(ElvitroManager.TOKEN_PREFS_KEY, ElvitroManager.FixJsonString(json["token"].ToString()));
                if (onAuthSuccessfull != null) onAuthSuccessfull(user, ElvitroManager.FixJsonString(json["code"].ToString()));
            }
        }

        protected IEnumerator CreateCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(UserServicesCalls.CreateCall, "User Service - Create fail. Error: ", request, url, postData))
            {
                JSONObject json = new JSONObject(request.text);
                // As with update and auth, the user is read from the body's "user" field, and the
                // "code" field is passed along beside it.
                User user = User.CreateUserFromJson(json["user"]);
                if (onCreateSuccessfull != null)
                {
                    onCreateSuccessfull(user, ElvitroManager.FixJsonString(json["code"].ToString()));
                }
            }
        }

        protected IEnumerator UpdateCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(UserServicesCalls.UpdateCall, "User Service - Update fail. Error: ", request, url, postData))
            {
                JSONObject json = new JSONObject(request.text);
                User user = User.CreateUserFromJson(json["user"]);
                if (onUpdateSuccessfull != null)
                {
                    onUpdateSuccessfull(user);
                }
            }
        }

        protected IEnumerator DeleteCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(UserServicesCalls.DeleteCall, "User Service - Delete fail. Error: ", request, url, postData))
            {
                // A successful delete ignores the response body; only the absence of an error
                // matters.
                if (onDeleteSuccessfull != null) onDeleteSuccessfull();
            }
        }

        protected IEnumerator FindCall(String id, string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            // Mirrors ManageError inline, so the retry can carry id and the fail event can include
            // it.
            if (!string.IsNullOrEmpty(request.error))
            {
                string status = ElvitroManager.GetStatus(request);
                if (ElvitroManager.CheckExpiredToken(status))
                {
                    JSONObject jsonCheck = new JSONObject(request.text);
                    PlayerPrefs.SetString(ElvitroManager.TOKEN_PREFS_KEY, ElvitroManager.FixJsonString(jsonCheck["token"].ToString()));
                    // The retry keeps the original id, so a later failure still reports which user
                    // was sought.
                    StartCoroutine(FindCall(id, url, postData));
                }
                else {
                    Debug.LogError("User Service - Find fail. Error: " + status);
                    if (onFindFail != null) onFindFail(status, id);
                }
            }
            else
            {
                JSONObject json = new JSONObject(request.text);
                // The whole body is the user here, not a nested "user" field as in the other
                // calls.
                User user = User.CreateUserFromJson(json);
                if (onFindSuccessfull != null) onFindSuccessfull(user);
            }
        }

        protected IEnumerator ResetPasswordCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;
            // The body is parsed before the error check because the fail path reads "code" from
            // it. The success path reads "msg" from the same object.
            JSONObject json = new JSONObject(request.text);
            if (!string.IsNullOrEmpty(request.error))
            {
                string status = ElvitroManager.GetStatus(request);
                if (ElvitroManager.CheckExpiredToken(status))
                {
                    JSONObject jsonCheck = new JSONObject(request.text);
                    PlayerPrefs.SetString(ElvitroManager.TOKEN_PREFS_KEY, ElvitroManager.FixJsonString(jsonCheck["token"].ToString()));
                    // Restarts this coroutine directly with the same url and body, repeating
                    // ManageError's token-refresh behaviour without going through the table.
                    StartCoroutine(ResetPasswordCall(url, postData));
                }
                else {
                    Debug.LogError("User Service - Reset password fail. Error: " + status);
                    // Unlike the other fail events, this one reports the body's "code" value
                    // instead of the STATUS header, which stands in only when the body has none.
                    if (onResetPasswordFail != null) onResetPasswordFail(json["code"] != null ? ElvitroManager.FixJsonString(json["code"].ToString()) : status);
                }
            }
            else
            {
                // Success passes the body's "msg" text, run through FixJsonString, to listeners.
                if (this.onResetPasswordSuccess != null) onResetPasswordSuccess(ElvitroManager.FixJsonString(json["msg"].ToString()));
            }
        }

        protected IEnumerator CreateSubscriptionCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(UserServicesCalls.CreateSubsctiptionCall, "User Service - Create subscription fail. Error: ", request, url, postData))
            {
                // The response body is not read; success is signalled with no arguments.
                if(this.onCreateSubscriptionSuccess != null) onCreateSubscriptionSuccess();
            }
        }

        protected IEnumerator HasActiveSubscriptionCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(UserServicesCalls.HasActiveSubscriptionCall, "User Service - Has active subscription fail. Error: ", request, url, postData))
            {
                JSONObject json = new JSONObject(request.text);
                // The body's hasActiveSubscription field is required here. Its text must parse as
                // true or false, unlike in AuthCall, where it may be absent.
                if (this.onHasActiveSubscriptionSuccess != null) onHasActiveSubscriptionSuccess(bool.Parse(json["hasActiveSubscription"].ToString()));
            }
        }

        protected IEnumerator CurrentSubscriptionCall(string url, byte[] postData = null)
        {
            var request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(UserServicesCalls.CurrentSubscriptionCall, "User Service - Current subscription fail. Error: ", request, url, postData))
            {
                JSONObject json = new JSONObject(request.text);
                List<Subscription> currentSubscription = new List<Subscription>();
                // The body is read as a JSON array with one Subscription per element. An empty
                // array yields an empty list, and onCurrentSubscriptionSuccess is still raised.
                for (int i = 0; i < json.Count; i++)
                {
                    currentSubscription.Add(Subscription.CreateSubscriptionFromJson(json[i]));
                }
                if (onCurrentSubscriptionSuccess != null) onCurrentSubscriptionSuccess(currentSubscription);
            }
        }
    }
}
