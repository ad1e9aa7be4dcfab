// The start: stands in for the Unity player. It registers the scene builders, opens the first
// scene (the splash), then reads one command a line from standard input until it ends, running
// frames on virtual time, paced to real time: a moment after each command, and on and on while no
// command waits, as the player runs while nobody touches the screen.
using System;
using System.Collections.Concurrent;
using System.Threading;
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
		var lines = new BlockingCollection<string> ();
		new Thread (() => {
			string read;
			while ((read = Console.ReadLine ()) != null)
				lines.Add (read);
			lines.CompleteAdding ();
		}) { IsBackground = true }.Start ();
		while (!Application.quitRequested && !lines.IsCompleted) {
			if (!lines.TryTake (out string line)) {
				EngineLoop.Frame ();
				continue;
			}
			Commands.Run (line);
			if (!Application.quitRequested)
				EngineLoop.RunFor (Moment);
		}
		Console.Out.Flush ();
		return 0;
	}
}
