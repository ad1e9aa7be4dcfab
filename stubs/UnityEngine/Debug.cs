// Stand-in for Unity's Debug: each call prints one line to standard output at once. Warnings and
// errors carry a prefix; an exception prints as "Exception: Type: message at first frame".
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object gate = new object ();

		static void Write (string line)
		{
			lock (gate)
				Console.WriteLine (line);
		}

		public static void Log (object message)
		{
			Write (message == null ? "Null" : message.ToString ());
		}


		public static void LogWarning (object message)
		{
			Write ("Warning: " + message);
		}


		public static void LogError (object message)
		{
			Write ("Error: " + message);
		}


		public static void LogException (Exception exception)
		{
			while (exception is System.Reflection.TargetInvocationException && exception.InnerException != null)
				exception = exception.InnerException;
			string frame = "";
			if (exception.StackTrace != null) {
				string first = exception.StackTrace.Split ('\n') [0].Trim ();
				frame = " " + first;
			}
			Write ("Exception: " + exception.GetType ().FullName + ": " + exception.Message + frame);
		}

	}
}
