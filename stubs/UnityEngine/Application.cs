// Stand-in for Unity's Application. persistentDataPath is the folder named by the environment
// variable GAME_DATA_DIR (default: "data" in the current directory), created if missing, so two
// clients on one machine keep apart. The player is a phone with Spanish as its language and a
// working network. OpenURL prints "OpenURL <url>"; Quit sets quitRequested and sends
// OnApplicationQuit to the live scripts; the browser calls of a web build do nothing.
using System;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum SystemLanguage
	{
		Chinese = 6,
		English = 10,
		Portuguese = 28,
		Spanish = 34,
		ChineseSimplified = 40,
		ChineseTraditional = 41
	}

	public static class Application
	{
		/// <summary>The environment variable naming the persistent-data folder.</summary>
		public const string DataDirVariable = "GAME_DATA_DIR";

		/// <summary>Set by Quit; the host stops when it sees it.</summary>
		public static bool quitRequested;

		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable (DataDirVariable);
				if (string.IsNullOrEmpty (dir))
					dir = "data";
				dir = Path.GetFullPath (dir);
				Directory.CreateDirectory (dir);
				return dir;
			}
		}

		public static string version {
			get { return "1.0.0"; }
		}

		public static string identifier {
			get { return "com.bradavio.tegmovil"; }
		}

		public static SystemLanguage systemLanguage {
			get { return SystemLanguage.Spanish; }
		}

		public static NetworkReachability internetReachability {
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static string loadedLevelName {
			get { return SceneManagement.SceneManager.GetActiveScene ().name; }
		}

		public static void LoadLevel (string name)
		{
			SceneManagement.SceneManager.LoadScene (name);
		}

		public static void OpenURL (string url)
		{
			Debug.Log ("OpenURL " + url);
		}

		public static void Quit ()
		{
			if (quitRequested)
				return;
			quitRequested = true;
			EngineLoop.Broadcast ("OnApplicationQuit", null);
		}

		public static void ExternalCall (string functionName, params object[] args)
		{
		}

		public static void ExternalEval (string script)
		{
		}
	}
}
