/*
 * Carries game settings and mode flags from the menus into the "Map" scene. Instance finds a Data
 * already in the scene or creates a persistent one, so settings written before the scene loads are
 * still there afterwards. Each Set*AndStart method stores the settings, sets the online and
 * saved-game flags for its mode, and then loads "Map".
 */
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine;

public class Data : MonoBehaviour
{
	public Hashtable ht;
	public string matchId;
	public bool online;
	public bool rejoining;
	public bool savedGame;
	public bool anyHuman;

	private static Data instance;

	public static Data Instance {
		get {
			if (instance == null) {
				// A Data found in the scene is used as is. Only a newly created container is
				// marked DontDestroyOnLoad here.
				instance = GameObject.FindObjectOfType<Data>();

				if (instance == null)
				{
					GameObject container = new GameObject("Data");
					container.AddComponent(typeof(Data));
					DontDestroyOnLoad(container);
					instance = container.GetComponent<Data>();
				}
			}

			return instance;
		}
	}

	public void SetOfflineAndStart (Hashtable gameSettingsHt)
	{
		this.ht = gameSettingsHt;
		this.online = false;
		this.savedGame = false;

		// The fields are assigned before LoadScene, so they are already set when the new scene
		// starts.
		SceneManager.LoadScene ("Map");
	}

	public void SetOnlineAndStart (string matchId, Hashtable gameSettingsHt)
	{
		this.ht = gameSettingsHt;
		this.matchId = matchId;
		this.online = true;
		this.savedGame = false;

		SceneManager.LoadScene ("Map");

	}

	public void SetSavedGameAndStart (Hashtable gameSettingsHt)
	{
		this.online = false;
		this.savedGame = true;
		this.ht = gameSettingsHt;

		SceneManager.LoadScene ("Map");

	}
}
