using System.Collections;
using UnityEngine;

namespace DorvaVia
{
    /// <summary>
    /// Fetches the game's news ("what's new") and the Talbetix portal address from the api server.
    /// The first access creates one persistent object, so listeners may subscribe before any scene
    /// holds it. Results arrive only through the events; a failed request is logged and raises
    /// nothing.
    /// </summary>
    public class BugsBunnyManager : MonoBehaviour
    {
        /* DELEGATES */
        public delegate void OnWhatsNewRetrieveSuccessDelegate(JSONObject response);
        public event OnWhatsNewRetrieveSuccessDelegate OnWhatsNewRetrieveSuccess;
        public delegate void OnTalbetixURLRetrieveSuccessDelegate(string response);
        public event OnTalbetixURLRetrieveSuccessDelegate OnTalbetixURLRetrieveSuccess;

        /* DEFINES */
        public const string BASE_URL = "http://api.example/api/";
        public const string NEWS_SERVICE = "News/get?gameId=";
        /// <summary>
        /// This game's id on the api server, also sent with analytics events.
        /// </summary>
        public const string GAME_ID = "2";

        private const string SERVER_RESPONSE = "ServerResponse";
        private const string NEWS = "news";
        private const string TALBETIX_URL = "talbetixUrl";

        /* ATTRIBUTES */
        private static BugsBunnyManager _instance;

        public static BugsBunnyManager instance
        {
            get
            {
                if (_instance == null)
                {
                    new GameObject("BugsBunnyManager").AddComponent<BugsBunnyManager>();
                }
                return _instance;
            }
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
        }

        public static string GetGameID()
        {
            return GAME_ID;
        }

        public void GetNewData()
        {
            StartCoroutine(GetNewDataCall(BASE_URL + NEWS_SERVICE + GAME_ID));
        }

        protected IEnumerator GetNewDataCall(string url)
        {
            WWW request = new WWW(url);
            yield return request;

            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("BugsBunny - Get new data fail. Error: " + request.error);
                yield break;
            }

            JSONObject serverResponse = new JSONObject(request.text)[SERVER_RESPONSE];
            if (serverResponse == null)
            {
                Debug.LogError("BugsBunny - Get new data: no " + SERVER_RESPONSE + " in the answer.");
                yield break;
            }

            // The portal address, when sent, arrives as a plain string without its quotes.
            if (serverResponse[TALBETIX_URL] != null && OnTalbetixURLRetrieveSuccess != null)
            {
                OnTalbetixURLRetrieveSuccess(serverResponse[TALBETIX_URL].ToStringUnquoted());
            }

            // An absent or empty news object means there is nothing new to show.
            JSONObject news = serverResponse[NEWS];
            if (news != null && news.Count > 0 && OnWhatsNewRetrieveSuccess != null)
            {
                OnWhatsNewRetrieveSuccess(news);
            }
        }
    }
}
