/*
 * Singleton that reads the bundle version and build number from a "versions" text asset in
 * Resources. Awake and both getters call LoadVersionFile while systemReady is false. If the asset
 * is missing, both values stay "0".
 */
using UnityEngine;

public class VersionTrackerFromFile : Singleton<VersionTrackerFromFile>
{
	
	private bool systemReady = false;
	
	private string VERSION_NUMBER = "0";
	private string BUNDLE_VERSION = "0";
	
	protected VersionTrackerFromFile() {}

	void Awake()
	{
		if (!systemReady)
		{
			LoadVersionFile ();
		}
	}

	private void LoadVersionFile()
	{
		TextAsset versionsAsset = Resources.Load<TextAsset> ("versions");
		
		if (versionsAsset == null) {
			return;
		}
		
		// Expects at least three lines, with the second and third in key=value form. Each value is
		// the text after the first '='. Example: "bundle=1.4" gives "1.4".
		string[] lines = versionsAsset.ToString ().Split ( '\n' );

		BUNDLE_VERSION = lines [1].Split ('=') [1];
		VERSION_NUMBER = lines [2].Split ('=') [1];

		// Splitting on '\n' leaves a trailing '\r' from Windows line endings, so the line-ending
		// characters are stripped from both values.
		BUNDLE_VERSION = BUNDLE_VERSION.Replace ("\r\n", string.Empty);
		BUNDLE_VERSION = BUNDLE_VERSION.Replace ("\r", string.Empty);
		BUNDLE_VERSION = BUNDLE_VERSION.Replace ("\n", string.Empty);

		VERSION_NUMBER = VERSION_NUMBER.Replace ("\r\n", string.Empty);
		VERSION_NUMBER = VERSION_NUMBER.Replace ("\r", string.Empty);
		VERSION_NUMBER = VERSION_NUMBER.Replace ("\n", string.Empty);
	}

	public string GetBundleVersion()
	{
		if (systemReady)
		{
			return BUNDLE_VERSION;
		}
		else
		{
			LoadVersionFile ();
		}
		return BUNDLE_VERSION;
	}

	public string GetBuildNumber()
	{
		if (systemReady)
		{
			return VERSION_NUMBER;
		}
		else
		{
			LoadVersionFile ();
		}
		return VERSION_NUMBER;
	}
}
