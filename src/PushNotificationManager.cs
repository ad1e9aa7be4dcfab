/*
 * Singleton that fetches push notification definitions from a server and schedules them as local
 * notifications. Awake registers the instance and calls Initialize. Initialize sets a stored
 * version of "1" when none exists and, if the network is reachable, requests pushes for that
 * version, game id and language. On success the server's version replaces the stored one, and each
 * returned push is scheduled under a new id. Every PlayerPrefs key is suffixed with game id and
 * language, so each pair keeps its own version and id counter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PushNotificationManager : MonoBehaviour {

    private static PushNotificationManager _instance;

    protected string DOWNLOAD_PUSH_URL = "test";
    protected string PUSH_NOTIFICATION_VERSION_PREFS_KEY = "PushNotificationLocalVersion";
    protected string PUSH_NOTIFICATION_ID_PREFS_KEY = "PushNotificationLastId";
    protected string GAME_LANGUAGE = "es";
    protected string GAME_ID = "TEG";
    
    public static PushNotificationManager instance {
        get {
            // Before any Awake has run, the instance is looked up in the scene and kept across
            // scene loads.
            if (_instance == null) {
                _instance = FindObjectOfType<PushNotificationManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }
    
    void Awake() {
        if (_instance == null) {
            _instance = this;
            DontDestroyOnLoad(this);
            Debug.Log("Push notification manager instance created.");
        }
        else if (this != _instance) {
            Destroy(gameObject);
            Debug.LogWarning("There is already another instance of push notification manager.");
        }

        Initialize();
    }

    public int GetPushNotificationId() {
        if (!PlayerPrefs.HasKey(PUSH_NOTIFICATION_ID_PREFS_KEY + GAME_ID + GAME_LANGUAGE)) {
            PlayerPrefs.SetInt(PUSH_NOTIFICATION_ID_PREFS_KEY + GAME_ID + GAME_LANGUAGE, -1);
        }
        // The counter is seeded with -1, so the first call returns 0 and later calls return 1, 2
        // and so on, giving each scheduled push a distinct id.
        int newId = PlayerPrefs.GetInt(PUSH_NOTIFICATION_ID_PREFS_KEY + GAME_ID + GAME_LANGUAGE) + 1;
        PlayerPrefs.SetInt(PUSH_NOTIFICATION_ID_PREFS_KEY + GAME_ID + GAME_LANGUAGE, newId);
        return newId;
    }

    public void ScheduleNotifications(List<PushNotification> pushNotifications) {
        
        foreach (PushNotification item in pushNotifications) {
            ScheduleNotification(item);
        }
    }

    public void ScheduleNotification(PushNotification push) {
        // The delay comes from the push in seconds, with a fixed colour, the "app_icon" icon and
        // inexact timing.
        LocalNotification.SendNotification(GetPushNotificationId(), push.secondsToPush, push.title, push.content, new Color32(0xff, 0x44, 0x44, 0xff), true, true, true, "app_icon", LocalNotification.NotificationExecuteMode.Inexact);
    }

    protected void Initialize() {
        if(!PlayerPrefs.HasKey(PUSH_NOTIFICATION_VERSION_PREFS_KEY + GAME_ID + GAME_LANGUAGE) && string.IsNullOrEmpty(PlayerPrefs.GetString(PUSH_NOTIFICATION_VERSION_PREFS_KEY + GAME_ID + GAME_LANGUAGE))) {
            PlayerPrefs.SetString(PUSH_NOTIFICATION_VERSION_PREFS_KEY + GAME_ID + GAME_LANGUAGE , "1");
        }

        if(Application.internetReachability != NetworkReachability.NotReachable) {
            StartCoroutine(CheckServerPushNotifications());
        }
    }

    protected IEnumerator CheckServerPushNotifications() {
        WWW checkServerPushes = new WWW(DOWNLOAD_PUSH_URL + "?version=" + PlayerPrefs.GetString(PUSH_NOTIFICATION_VERSION_PREFS_KEY + GAME_ID + GAME_LANGUAGE) +"&gameid="+GAME_ID+"&language="+GAME_LANGUAGE);
        yield return checkServerPushes;
        if(string.IsNullOrEmpty(checkServerPushes.error)) {
            JSONObject jsnResponse = new JSONObject(checkServerPushes.text);
            // The version is stored through ToString, so a JSON string value keeps its quotes and
            // is sent that way in the next query.
            PlayerPrefs.SetString(PUSH_NOTIFICATION_VERSION_PREFS_KEY + GAME_ID + GAME_LANGUAGE, jsnResponse["version"].ToString());
            ScheduleNotifications(PushNotification.CreatePushListFromJson(jsnResponse["pushNotifications"]));
        }
        else {
            Debug.LogError("Couldn't check for new pushes: " + checkServerPushes.error);
        }
    }
}
