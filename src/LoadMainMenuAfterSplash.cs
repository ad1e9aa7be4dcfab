/*
 * Runs on the splash screen. It keeps the device screen awake, starts analytics, and begins
 * loading the "Menu" scene in the background. The menu is shown only once load() is called.
 */
using Widow.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadMainMenuAfterSplash : MonoBehaviour
{
	
	AsyncOperation async;

	void Awake ()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Analytics.Init ();
	}

	void Start ()
	{
		async = SceneManager.LoadSceneAsync ("Menu");
		// With activation off, the load stops near completion until load() sets this to true.
		async.allowSceneActivation = false;
	}

	public void load ()
	{
		async.allowSceneActivation = true;
	}
}
