// The scene builders: one per scene the game loads. Each creates the real components the saved
// scene held and sets what the inspector set; the engine stand-in fills every other serialized
// reference. Builders hold no game logic.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
	public static void Register ()
	{
		SceneManager.RegisterBuilder ("Splash", 0, Splash);
		SceneManager.RegisterBuilder ("Menu", 1, Menu);
	}

	/// <summary>A new scene object carrying the given components, the first one named after it.</summary>
	public static GameObject Add (string name, params Type[] components)
	{
		var go = new GameObject (name);
		foreach (Type type in components)
			go.AddComponent (type);
		return go;
	}

	public static T Add<T> (string tag = null) where T : Component
	{
		GameObject go = Add (typeof(T).Name, typeof(T));
		if (tag != null)
			go.tag = tag;
		return go.GetComponent<T> ();
	}

	static void Splash ()
	{
		Add<LoadMainMenuAfterSplash> ();
	}

	static void Menu ()
	{
		Add<FocusController> ();
		Add<MainMenuViewController> ();
	}
}
