using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;

/// <summary>
/// The server stand-in, run in the tests' process on a free port: Up points the game's requests at
/// it (http_proxy, and the proxy of the reachability probe), Down at a closed port. Until lets real
/// time pass while the game waits for the server's answers.
/// </summary>
public static class ServerFixture
{
	static WebApplication app;
	static string address;

	public static void Up ()
	{
		if (app == null) {
			address = "http://127.0.0.1:" + FreePort ();
			app = ServerStandIn.Server.Build (new[] { "--urls", address });
			var started = new ManualResetEventSlim ();
			app.Lifetime.ApplicationStarted.Register (started.Set);
			app.RunAsync ();
			if (!started.Wait (TimeSpan.FromSeconds (30)))
				throw new TimeoutException ("the server stand-in did not start");
		}
		Route (address);
	}

	public static void Down ()
	{
		Route ("http://127.0.0.1:" + FreePort ());
	}

	static void Route (string proxy)
	{
		Environment.SetEnvironmentVariable ("http_proxy", proxy);
		WebRequest.DefaultWebProxy = new WebProxy (proxy);
	}

	static int FreePort ()
	{
		var listener = new TcpListener (IPAddress.Loopback, 0);
		listener.Start ();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop ();
		return port;
	}

	/// <summary>Runs frames, a few real milliseconds each, until cond holds (at most 30 s of game time).</summary>
	public static bool Until (Func<bool> cond)
	{
		return EngineLoop.RunUntil (() => {
			if (cond ())
				return true;
			Thread.Sleep (5);
			return false;
		}, 30f);
	}

	/// <summary>What was printed while the action ran.</summary>
	public static string Printed (Action action)
	{
		TextWriter console = Console.Out;
		var printed = new StringWriter ();
		Console.SetOut (printed);
		try {
			action ();
		} finally {
			Console.SetOut (console);
		}
		return printed.ToString ();
	}
}
