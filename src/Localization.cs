/*
 * Loads UI strings for a language from a JSON text resource named after that language, such as
 * "English". It also keeps a folder prefix used to find localized sprites. Instance finds or
 * creates a persistent object and calls SetLanguage("Spanish") the first time it resolves, even on
 * an instance it finds in the scene. GetDefaultLanguage maps the system language to one of four
 * names but does not apply it. Localize falls back to the key itself, so missing text shows the
 * raw key.
 */
using System;
using System.Collections;
using UnityEngine;

public class Localization : MonoBehaviour
{

	public string language;
	public string languagePrefix;

	static Localization instance;

	public static Localization Instance {
		get {
			if (instance == null) {
				instance = GameObject.FindObjectOfType<Localization> ();

				if (instance == null) {
					GameObject container = new GameObject ("Localization");
					container.AddComponent (typeof(Localization));
					DontDestroyOnLoad (container);
					instance = container.GetComponent<Localization> ();
				}
				instance.SetLanguage ("Spanish");
			}

			return instance;
		}
	}

	Hashtable dictionnary;

	public void SetLanguage (string language)
	{
		Debug.Log ("SET LANGUAGE language=" + language);
		this.language = language;
		// If the resource is missing the dictionary is set to null, so every Localize call then
		// returns its key.
		TextAsset textAsset = Resources.Load (language, typeof(TextAsset)) as TextAsset;
		if (textAsset != null) {
			this.dictionnary = MiniJsonExtensions.hashtableFromJson (textAsset.text);
		} else {
			Debug.LogError ("Text asset for " + language + " not found");
			this.dictionnary = null;
		}

		SetPrefix (language);
	}

	private void SetPrefix (string language)
	{
		// A language outside these four leaves the previous prefix in place.
		switch (language)
		{
		case "Spanish":
			languagePrefix = "SP";
			break;
		case "English":
			languagePrefix = "EN";
			break;
		case "Portuguese":
			languagePrefix = "PT";
			break;
		case "Chinese":
			languagePrefix = "CH";
			break;
		}
	}

	public static string GetDefaultLanguage ()
	{
		string language = string.Empty;
		// Every Chinese variant maps to "Chinese", and any language not listed falls back to
		// "English".
		switch (Application.systemLanguage) {

		case SystemLanguage.Portuguese:
			language = "Portuguese";
			break;

		case SystemLanguage.Spanish:
			language = "Spanish";
			break;

		case SystemLanguage.Chinese:
			language = "Chinese";
			break;

		case SystemLanguage.ChineseSimplified:
			language = "Chinese";
			break;

		case SystemLanguage.ChineseTraditional:
			language = "Chinese";
			break;

		default:
			language = "English";
			break;

		}
		return language;
	}

	public string Localize (string key)
	{
		if (this.dictionnary == null || !this.dictionnary.Contains (key)) {
			return key;
		} else {
			return (string)this.dictionnary [key];
		}
	}

	public Sprite LocalizeImg (string key)
	{



		// Builds a path such as "EN/" + key. Resources.Load returns null when no sprite exists
		// there.
		return Resources.Load<Sprite> (languagePrefix + "/" + key);
	}

	public Sprite LocalizeGameImg (string key)
	{


		// Game images exist only in two folders: "CH/" for Chinese and "EN/" for every other
		// language.
		return Resources.Load<Sprite> ((language.Equals("Chinese") ? "CH/" : "EN/") + key);
	
	}
}
