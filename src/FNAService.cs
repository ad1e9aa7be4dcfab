/*
 * Keeps ten ad-display flags in PlayerPrefs. On the first run each flag is set to 1 as a default.
 * If the network is reachable, a coroutine then fetches a JSON ad config and rewrites each flag
 * from it. The first-run marker is written only after a successful fetch, so the defaults are
 * applied again on every launch until one fetch succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSONWGCrossPromotion;

public class FNAService : Singleton<FNAService> {
    private void Awake() {

        if (!PlayerPrefs.HasKey("FirstTimeFNAService")) {
            SetFNADefaultKeys();
        }

        if (Application.internetReachability != NetworkReachability.NotReachable) {
            StartCoroutine(CheckfnaBooleans("http://api.example/api/ads/get?gameId=2"));
        }

    }

    private void SetFNADefaultKeys() {
        PlayerPrefs.SetInt(FNA_INGAME, 1);
        PlayerPrefs.SetInt(FNA_TUTORIAL, 1);
        PlayerPrefs.SetInt(FNA_PERFIL, 1);
        PlayerPrefs.SetInt(FNA_OFFLINE, 1);
        PlayerPrefs.SetInt(FNA_ONLINE, 1);
        PlayerPrefs.SetInt(FNA_MENU, 1);
        PlayerPrefs.SetInt(FNA_RANKING, 1);
        PlayerPrefs.SetInt(FNA_LOADING, 1);
        PlayerPrefs.SetInt(FNA_SCROLL, 1);
        PlayerPrefs.SetInt(FNA_PLAY, 1);
    }

    private void UnSetFNADefaultKeys() {
        PlayerPrefs.DeleteKey(FNA_INGAME);
        PlayerPrefs.DeleteKey(FNA_TUTORIAL);
        PlayerPrefs.DeleteKey(FNA_PERFIL);
        PlayerPrefs.DeleteKey(FNA_OFFLINE);
        PlayerPrefs.DeleteKey(FNA_ONLINE);
        PlayerPrefs.DeleteKey(FNA_MENU);
        PlayerPrefs.DeleteKey(FNA_RANKING);
        PlayerPrefs.DeleteKey(FNA_LOADING);
        PlayerPrefs.DeleteKey(FNA_SCROLL);
        PlayerPrefs.DeleteKey(FNA_PLAY);
    }

    private IEnumerator CheckfnaBooleans(string fnaURL) {
        WWW www = new WWW(fnaURL);

        yield return www;
        if (www.isDone && string.IsNullOrEmpty(www.error)) {
            // Only the first element of the ServerResponse.ads array is used, and each flag is
            // read from it as a field named after its key.
            var fnaJSONResponse = JSONNode.Parse(www.text)["ServerResponse"]["ads"][0];

            CheckAndSetFNAKeys(fnaJSONResponse, FNA_INGAME);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_TUTORIAL);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_PERFIL);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_OFFLINE);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_ONLINE);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_MENU);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_RANKING);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_LOADING);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_SCROLL);
            CheckAndSetFNAKeys(fnaJSONResponse, FNA_PLAY);

            PlayerPrefs.SetInt("FirstTimeFNAService", 1);
        }
    }

    private void CheckAndSetFNAKeys(JSONNode response, string key) {
        // A value that is not true removes the key rather than storing 0, so that flag then drops
        // its default of 1.
        if (response[key].AsBool) {
            PlayerPrefs.SetInt(key, 1);
        }
        else {
            if (PlayerPrefs.HasKey(key)) {
                PlayerPrefs.DeleteKey(key);
            }
        }
    }

    /// <summary>
    /// These constants serve both as PlayerPrefs keys and as the field names expected in the server
    /// JSON.
    /// </summary>
    public const string FNA_INGAME = "fnaInGame";
    public const string FNA_TUTORIAL = "fnaTutorial";
    public const string FNA_PERFIL = "fnaPerfil";
    public const string FNA_OFFLINE = "fnaOffline";
    public const string FNA_ONLINE = "fnaOnline";
    public const string FNA_MENU = "fnaMenu";
    public const string FNA_RANKING = "fnaRanking";
    public const string FNA_LOADING = "fnaLoading";
    public const string FNA_SCROLL = "fnaScroll";
    public const string FNA_PLAY = "fnaPlay";
}
