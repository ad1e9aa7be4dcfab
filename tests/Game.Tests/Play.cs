using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>Starts the game as the host does, on a fresh data folder, and drives it by the host's commands.</summary>
public static class Play
{
	public static void Start (string scene = "Splash")
	{
		EngineLoop.Reset ();
		Application.quitRequested = false;
		string dir = Path.Combine (Path.GetTempPath (), "game-tests", Guid.NewGuid ().ToString ("N"));
		Environment.SetEnvironmentVariable (Application.DataDirVariable, dir);
		Scenes.Register ();
		SceneManager.LoadScene (scene);
		EngineLoop.RunFor (1f);
	}

	/// <summary>Runs each command and a moment of game time after it, as the host does.</summary>
	public static void Run (params string[] commands)
	{
		foreach (string command in commands) {
			Commands.Run (command);
			EngineLoop.RunFor (1f);
		}
	}

	public static T Find<T> () where T : Component
	{
		return (T)Commands.Find (typeof(T).Name);
	}
}
