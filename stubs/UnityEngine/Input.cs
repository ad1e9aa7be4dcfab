// Stand-in for Unity's Input and KeyCode. There is no keyboard: the host or a test calls
// Input.PressKey, and that key then reads as GetKeyDown, GetKey and GetKeyUp during the next frame
// only: pressed and released within one frame, as a phone's back button is.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Tab = 9,
		Escape = 27
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> queued = new HashSet<KeyCode> ();
		static HashSet<KeyCode> down = new HashSet<KeyCode> ();
		static HashSet<KeyCode> up = new HashSet<KeyCode> ();

		/// <summary>Presses the key for the next frame (the stand-in's own call, not Unity's).</summary>
		public static void PressKey (KeyCode key)
		{
			queued.Add (key);
		}

		public static bool GetKeyDown (KeyCode key)
		{
			return down.Contains (key);
		}

		public static bool GetKey (KeyCode key)
		{
			return down.Contains (key);
		}

		public static bool GetKeyUp (KeyCode key)
		{
			return up.Contains (key);
		}

		/// <summary>At the start of a frame: the queued keys go down and up.</summary>
		internal static void NextFrame ()
		{
			down = new HashSet<KeyCode> (queued);
			up = down;
			queued.Clear ();
		}

		internal static void Reset ()
		{
			queued.Clear ();
			down = new HashSet<KeyCode> ();
			up = new HashSet<KeyCode> ();
		}
	}
}
