/*
 * Asks a remote service for build configuration when the component wakes. The request body is JSON
 * holding the application identifier, a fixed OS name and the app version. The response handler
 * stores the "mediator" section in PlayerPrefs under the ads configuration key. It also reads two
 * settings from the "dictionary" section into the public static fields FS_URL and ACESSO_AO_CLUBE,
 * which keep their built-in values until a response changes them. Any section whose text contains
 * "not found" is skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Widow.Ads;

public class GetElvitroValues : MonoBehaviour
{
	private const string BASE_URL = "https://games.services.example/";
	private const string GAME_SERVICE = "game/";
	private const string BUILD_DATA_SERVICE = "builddata";

	/// <summary>
	/// Used to create parameters to send to the API
	/// </summary>
	private const string APPLICATION_ID_KEY = "applicationId";
	private const string OS_KEY = "os";
	private const string BUILD_KEY = "buildCode";
	private const string NOT_FOUND_KEY = "not found";

	private const string OS_ID = "Android";


	public static string FS_URL  = "https://portal.example/mobile/fsintegrator/signin";	
	public static bool ACESSO_AO_CLUBE = true;

    private void Awake()
	{
		JSONObject requestBody = new JSONObject();
		requestBody.AddField(APPLICATION_ID_KEY, Application.identifier);
		requestBody.AddField(OS_KEY, OS_ID);
		requestBody.AddField(BUILD_KEY, Application.version);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");

		// The URL is the three constants joined in order, and ParseDataElvitro receives the
		// response text.
		WebConnector.MakeCall(BASE_URL + GAME_SERVICE + BUILD_DATA_SERVICE,
				  ParseDataElvitro,
				  System.Text.Encoding.UTF8.GetBytes(requestBody.ToString()),
				  headers
		);

	}

    protected virtual void ParseDataElvitro(string response)
	{
		JSONObject jsonObject = new JSONObject(response);

		if (!jsonObject["mediator"].ToStringUnquoted().Contains(NOT_FOUND_KEY))
		{
			// The section is saved through ToString, so it is stored as JSON text and not as an
			// unquoted value.
			PlayerPrefs.SetString(Ads.ADS_CONFIGURATION_JSON, jsonObject["mediator"].ToString());
			PlayerPrefs.Save();
		}
      
        if (!jsonObject["dictionary"].ToStringUnquoted().Contains(NOT_FOUND_KEY))
		{
			JSONObject jsonDictionary = jsonObject["dictionary"];
      
          if (jsonDictionary["FsURL"] != null) {
            string fsURL = jsonDictionary["FsURL"].ToString();
            if (!string.IsNullOrEmpty(fsURL)) {
                // Removing every quote and backslash turns the JSON string form into a plain URL.
                // That form wraps the value in quotes and may escape characters with backslashes.
                fsURL = fsURL.Replace("\"", string.Empty);
                fsURL = fsURL.Replace("\\", string.Empty);
                FS_URL = fsURL;
            }
            // This is logged at error level whether or not the value changed.
            Debug.LogError("FS_URL: " + FS_URL);
    }
      
      if(jsonDictionary["showAcessoAoClubeButton"]!=null){
        // Any value other than true (a JSON boolean or string), in any letter case, turns the
        // button off.
        if (jsonDictionary["showAcessoAoClubeButton"].ToStringUnquoted().ToLower() == "true") {
          ACESSO_AO_CLUBE = true;
        }else {
          ACESSO_AO_CLUBE = false;
        }
        Debug.LogError("showAcessoAoClubeButton: " + ACESSO_AO_CLUBE);
      }
    }
    }
}
