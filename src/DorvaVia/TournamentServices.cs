/*
 * Sends the game's tournament requests to a web service with Unity's WWW class. Each public method
 * builds a URL, plus a JSON body for saving points, and starts a coroutine. The coroutine waits
 * for the response, turns the JSON into Tournament or PlayerInRanking objects and raises the
 * matching success event. Failed responses go through ManageError. That method either stores a
 * refreshed token and reissues the same request through the autoCalls table, or logs the status
 * and raises the matching fail event through errorCallbacks. Both tables are keyed by
 * TournamentServicesCalls and filled in Awake, and results reach callers only through events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace DorvaVia
{
    /// <summary>
    /// Every request runs as a coroutine started on this component, so it must sit on an active
    /// GameObject for calls to progress.
    /// </summary>
    public class TournamentServices : MonoBehaviour
    {
        /// <summary>
        /// Each operation has a success delegate and a fail delegate; the fail delegates receive
        /// the status string that ManageError passes on.
        /// </summary>
        public delegate void OnSavePointsSuccessfullDelegate();
        public delegate void OnSavePointsFailDelegate(string error);

        public delegate void OnRetrieveUserTournamenRankingSuccessfullDelegate(List<PlayerInRanking> users);
        public delegate void OnRetrieveUserTournamentRankingFailDelegate(string error);

        public delegate void OnGetTournamentSuccessfullDelegate(Tournament tournament);
        public delegate void OnGetTournamentFailDelegate(string error);

        public delegate void OnGetActiveTournamentsSuccessfullDelegate(List<Tournament> tournaments);
        public delegate void OnGetActiveTournamentsFailDelegate(string error);

        public delegate void OnGetPreviousTournamentsSuccessfullDelegate(List<Tournament> tournaments);
        public delegate void OnGetPreviousTournamentFailDelegate(string error);

        public delegate void OnGetTournamentRankingSuccessfullDelegate(List<PlayerInRanking> playersInRanking);
        public delegate void OnGetTournamentRankingFailDelegate(string error);

        #region EVENTS
        /// <summary>
        /// Each event is checked for null before it is raised, so a response with no subscriber is
        /// processed and then discarded without error.
        /// </summary>
        public event OnSavePointsSuccessfullDelegate onSavePointsSuccessfull;
        public event OnSavePointsFailDelegate onSavePointsFail;

        public event OnRetrieveUserTournamenRankingSuccessfullDelegate onRetrieveUserTournamenRankingSuccessfull;
        public event OnRetrieveUserTournamentRankingFailDelegate onRetrieveUserTournamentRankingFail;

        public event OnGetTournamentSuccessfullDelegate onGetTournamentSuccessfull;
        public event OnGetTournamentFailDelegate onGetTournamentFail;

        public event OnGetActiveTournamentsSuccessfullDelegate onGetActiveTournamentsSuccessfull;
        public event OnGetActiveTournamentsFailDelegate onGetActiveTournamentsFail;

        public event OnGetPreviousTournamentsSuccessfullDelegate onGetPreviousTournamentsSuccessfull;
        public event OnGetPreviousTournamentFailDelegate onGetPreviousTournamentFail;

        public event OnGetTournamentRankingSuccessfullDelegate onGetTournamentRankingSuccessfull;
        public event OnGetTournamentRankingFailDelegate onGetTournamentRankingFail;
        #endregion

        /// <summary>
        /// Service paths are appended to BASE_URL; paths ending in "?" are followed by query
        /// parameters, while the tournament path ends in "/" and takes the id as a path segment.
        /// </summary>
        public const string BASE_URL = "https://tournaments.example/";
        public const string SAVE_POINTS_SERVICE = "userpoint/create/";
        public const string USER_TOURNAMENT_RANKING_SERVICE = "user/ranking?";
        public const string GET_TOURNAMENT_SERVICE = "tournament/";
        public const string GET_ACTIVE_TOURNAMENTS_SERVICE = "tournament/getcurrent?";
        public const string GET_PREVIOUS_TOURNAMENTS_SERVICE = "tournament/getprevious?";
        public const string GET_RANKING_TOP_SERVICE = "tournament/ranking?";

        /// <summary>
        /// Maps each call kind to an action that restarts its coroutine with a given url and body;
        /// only ManageError uses it, to repeat a request after a token refresh.
        /// </summary>
        protected Dictionary<TournamentServicesCalls, System.Action<string, byte[]>> autoCalls;
        /// <summary>
        /// Maps each call kind to raising its own fail event, letting ManageError report errors
        /// without a switch on the call kind.
        /// </summary>
        protected Dictionary<TournamentServicesCalls, System.Action<string>> errorCallbacks;

        #region MONOBEHAVIOUR_METHODS
        // Use this for initialization
        void Awake()
        {
            // Each lambda starts the coroutine on this component, so a retried request runs here
            // just like the first attempt.
            autoCalls = new Dictionary<TournamentServicesCalls, System.Action<string, byte[]>>
            {
                {
                    TournamentServicesCalls.SavePointsCall,
                    (url, postData) =>
                    {
                        StartCoroutine(SavePointsCall(url, postData));
                    }
                },
                {
                    TournamentServicesCalls.RetrievePlayerRankingInTournamentCall,
                    (url, postData) =>
                    {
                        StartCoroutine(RetrievePlayerRankingInTournamentCall(url, postData));
                    }
                },
                {
                    TournamentServicesCalls.GetTournamentCall,
                    (url, postData) =>
                    {
                        StartCoroutine(GetTournamentCall(url, postData));
                    }
                },
                {
                    TournamentServicesCalls.GetActiveTournamentsCall,
                    (url, postData) =>
                    {
                        StartCoroutine(GetActiveTournamentsCall(url, postData));
                    }
                },
                {
                    TournamentServicesCalls.GetPreviousTournamentsCall,
                    (url, postData) =>
                    {
                        StartCoroutine(GetPreviousTournamentsCall(url, postData));
                    }
                },
                {
                    TournamentServicesCalls.GetTournamentRankingCall,
                    (url, postData) =>
                    {
                        StartCoroutine(GetTournamentRankingCall(url, postData));
                    }
                }
            };

            errorCallbacks = new Dictionary<TournamentServicesCalls, System.Action<string>>
            {
                {
                    TournamentServicesCalls.SavePointsCall,
                    (error) =>
                    {
                        if (onSavePointsFail != null)
                            onSavePointsFail(error);
                    }
                },
                {
                    TournamentServicesCalls.RetrievePlayerRankingInTournamentCall,
                    (error) =>
                    {
                        if (onRetrieveUserTournamentRankingFail != null)
                            onRetrieveUserTournamentRankingFail(error);
                    }
                },
                {
                    TournamentServicesCalls.GetTournamentCall,
                    (error) =>
                    {
                        if (onGetTournamentFail != null)
                            onGetTournamentFail(error);
                    }
                },
                {
                    TournamentServicesCalls.GetActiveTournamentsCall,
                    (error) =>
                    {
                        if (onGetActiveTournamentsFail != null)
                            onGetActiveTournamentsFail(error);
                    }
                },
                {
                    TournamentServicesCalls.GetPreviousTournamentsCall,
                    (error) =>
                    {
                        if (onGetPreviousTournamentFail != null)
                            onGetPreviousTournamentFail(error);
                    }
                },
                {
                    TournamentServicesCalls.GetTournamentRankingCall,
                    (error) =>
                    {
                        if (onGetTournamentRankingFail != null)
                            onGetTournamentRankingFail(error);
                    }
                }
            };
        }
        #endregion

        #region PUBLIC_METHODS
        /// <summary>
        /// The body becomes {"user": userId, "game": gameId, "points": points}, UTF-8 encoded;
        /// because it is non-null, WWW sends the request as a POST.
        /// </summary>
        public void SavePoints(string userId, int points)
        {
            var postData = new JSONObject();

            postData.AddField("user", userId);
            // gameId is read from ElvitroManager.instance, so that instance must exist before this
            // is called.
            postData.AddField("game", ElvitroManager.instance.gameId);
            postData.AddField("points", points);

            StartCoroutine(SavePointsCall(BASE_URL + SAVE_POINTS_SERVICE, System.Text.Encoding.UTF8.GetBytes(postData.ToString())));
        }

        /// <summary>
        /// No body is passed, so WWW issues a GET; tournamentId and userId are concatenated into
        /// the query exactly as given.
        /// </summary>
        public void RetrievePlayerRankingInTournament(string tournamentId, string userId, int offset = 0)
        {
            StartCoroutine(RetrievePlayerRankingInTournamentCall(BASE_URL + USER_TOURNAMENT_RANKING_SERVICE + "tournamentId=" + tournamentId + "&userId=" + userId + "&limit=" + offset.ToString()));
        }

        public void GetTournament(string tournamentId)
        {
            // For tournamentId "abc" the URL is BASE_URL + "tournament/abc".
            StartCoroutine(GetTournamentCall(BASE_URL + GET_TOURNAMENT_SERVICE + tournamentId));
        }

        public void GetActiveTournaments()
        {
            // The query carries only the game id, taken from the same ElvitroManager instance used
            // by SavePoints.
            StartCoroutine(GetActiveTournamentsCall(BASE_URL + GET_ACTIVE_TOURNAMENTS_SERVICE + "gameId=" + ElvitroManager.instance.gameId));
        }

        public void GetPreviousTournaments(int amount, TournamentType type = TournamentType.Monthly)
        {
            // The enum is sent by name: GetPreviousTournaments(5) requests
            // "tournament/getprevious?gameId=<game id>&type=Monthly&limit=5".
            StartCoroutine(GetPreviousTournamentsCall(BASE_URL + GET_PREVIOUS_TOURNAMENTS_SERVICE + "gameId=" + ElvitroManager.instance.gameId + "&type=" + type.ToString() + "&limit=" + amount.ToString()));
        }

        public void GetTournamentRanking(string tournamentId, int page, int limit)
        {
            // GetTournamentRanking("t1", 2, 10) requests
            // "tournament/ranking?tournamentId=t1&page=2&limit=10".
            StartCoroutine(GetTournamentRankingCall(BASE_URL + GET_RANKING_TOP_SERVICE + "tournamentId=" + tournamentId + "&page=" + page.ToString() + "&limit=" + limit.ToString()));
        }
        #endregion

        #region PRIVATE_METHODS
        /// <summary>
        /// Returns true whenever request.error is non-empty, whether it retried or reported the
        /// failure, so callers skip parsing; false means the response is treated as a success.
        /// </summary>
        protected bool ManageError(TournamentServicesCalls tournamentServicesCall, string errorMessage, WWW request, string url, byte[] postData = null)
        {
            if (!string.IsNullOrEmpty(request.error))
            {
                string status = ElvitroManager.GetStatus(request);

                // On an expired token, the response body is read as JSON and its "token" field is
                // stored before the request is repeated.
                if (ElvitroManager.CheckExpiredToken(status))
                {
                    // FixJsonString is applied to the token value's ToString() text before it is
                    // saved under TOKEN_PREFS_KEY.
                    PlayerPrefs.SetString(ElvitroManager.TOKEN_PREFS_KEY, ElvitroManager.FixJsonString(new JSONObject(request.text)["token"].ToString()));

                    // The repeat reuses the original url and postData in a fresh coroutine, which
                    // raises its own events later; this attempt then ends without raising any.
                    autoCalls[tournamentServicesCall](url, postData);
                }
                else
                {
                    // The log line is the caller's message prefix followed by the status.
                    Debug.LogError(errorMessage + status);

                    // CheckUnauthorized gets the same status before the fail event fires, so any
                    // handling it does comes before subscribers hear of the failure.
                    ElvitroManager.instance.CheckUnauthorized(status);

                    // The fail event receives the STATUS header value rather than request.error,
                    // unless no response came.
                    // Every call kind needs an entry here too, or the lookup throws.
                    errorCallbacks[tournamentServicesCall](status);
                }

                return true;
            }

            return false;
        }
        #endregion

        #region CALLS
        protected IEnumerator SavePointsCall(string url, byte[] postData = null)
        {
            WWW request = new WWW(url, postData, ElvitroManager.GetHeaders());
            // Yielding the WWW suspends the coroutine until the download completes, so
            // request.error and request.text are read only after that point.
            yield return request;

            // On success the event carries no data, and the response body is never read.
            if (!ManageError(TournamentServicesCalls.SavePointsCall, "Tournaments Servics - Save points fail. Error: ", request, url, postData))
                if (onSavePointsSuccessfull != null)
                    onSavePointsSuccessfull();
        }

        protected IEnumerator RetrievePlayerRankingInTournamentCall(string url, byte[] postData = null)
        {
            WWW request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(TournamentServicesCalls.RetrievePlayerRankingInTournamentCall, "Tournament Service - Retrive player ranking in tournament fail. Error: ", request, url, postData))
            {
                // The body is read as a JSON array; each element becomes one PlayerInRanking in
                // order, and an empty array still raises the event with an empty list.
                var data = new JSONObject(request.text);

                var playersInRanking = new List<PlayerInRanking>();

                for (int i = 0; i < data.Count; i++)
                    playersInRanking.Add(PlayerInRanking.CreatePlayerInRankingFromJson(data[i]));

                if (onRetrieveUserTournamenRankingSuccessfull != null)
                    onRetrieveUserTournamenRankingSuccessfull(playersInRanking);
            }
        }

        protected IEnumerator GetTournamentCall(string url, byte[] postData = null)
        {
            WWW request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(TournamentServicesCalls.GetTournamentCall, "Tournament Services - Get tournament fail. Error: ", request, url, postData))
                if (onGetTournamentSuccessfull != null)
                    onGetTournamentSuccessfull(Tournament.CreateTournamentFromJson(new JSONObject(request.text)));
        }

        protected IEnumerator GetActiveTournamentsCall(string url, byte[] postData = null)
        {
            WWW request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(TournamentServicesCalls.GetActiveTournamentsCall, "Tournament service - Get active tournaments fail. Error: ", request, url, postData))
            {
                // Each array element becomes one Tournament in response order, and an empty array
                // yields an empty list.
                var data = new JSONObject(request.text);

                var tournaments = new List<Tournament>();

                for (int i = 0; i < data.Count; i++)
                    tournaments.Add(Tournament.CreateTournamentFromJson(data[i]));

                if (onGetActiveTournamentsSuccessfull != null)
                    onGetActiveTournamentsSuccessfull(tournaments);
            }
        }

        protected IEnumerator GetPreviousTournamentsCall(string url, byte[] postData = null)
        {
            WWW request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(TournamentServicesCalls.GetPreviousTournamentsCall, "Tournament Service - Get previous tournaments fail. Error: ", request, url, postData))
            {
                // Parsed exactly like the active tournaments response, but the result goes to the
                // previous-tournaments event.
                var data = new JSONObject(request.text);

                var tournaments = new List<Tournament>();

                for (int i = 0; i < data.Count; i++)
                    tournaments.Add(Tournament.CreateTournamentFromJson(data[i]));

                if (onGetPreviousTournamentsSuccessfull != null)
                    onGetPreviousTournamentsSuccessfull(tournaments);
            }
        }

        protected IEnumerator GetTournamentRankingCall(string url, byte[] postData = null)
        {
            WWW request = new WWW(url, postData, ElvitroManager.GetHeaders());
            yield return request;

            if (!ManageError(TournamentServicesCalls.GetTournamentRankingCall, "Tournament Service - Get tournament ranking fail. Error: ", request, url, postData))
            {
                // Parsed like the player ranking response: one PlayerInRanking for each array
                // element, in the order the service returned them.
                var data = new JSONObject(request.text);

                var playersInRanking = new List<PlayerInRanking>();

                for (int i = 0; i < data.Count; i++)
                    playersInRanking.Add(PlayerInRanking.CreatePlayerInRankingFromJson(data[i]));

                if (onGetTournamentRankingSuccessfull != null)
                    onGetTournamentRankingSuccessfull(playersInRanking);
            }
        }
        #endregion
    }
}
