// The start: stands in for the Unity player. It registers the scene builders, opens the first
// scene (the splash), then reads one command a line from standard input until it ends, running
// frames on virtual time, paced to real time, after each command.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	/// <summary>Game time run after each command.</summary>
	const float Moment = 1f;

	public static int Main (string[] args)
	{
		Scenes.Register ();
		EngineLoop.Paced = true;
		SceneManager.LoadScene ("Splash");
		EngineLoop.RunFor (Moment);
		string line;
		while (!Application.quitRequested && (line = Console.ReadLine ()) != null) {
			Commands.Run (line);
			if (!Application.quitRequested)
				EngineLoop.RunFor (Moment);
		}
		Console.Out.Flush ();
		return 0;
	}
}
