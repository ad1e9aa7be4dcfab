// Part of the engine stand-in (no Unity counterpart): the player loop that the host and the tests
// drive, on virtual time.
//   Frame()              one frame: Time advances by Step * timeScale; Start on behaviours not yet
//                        started, FixedUpdate (per fixedDeltaTime of game time), Update, coroutines,
//                        due Invoke calls, LateUpdate, end-of-frame coroutines, pending Destroy, then
//                        scene loads asked for during the frame.
//   RunFrames(n), RunFor(seconds) (unscaled game time), RunUntil(cond, maxSeconds).
//   Reset()              destroys every object, clears coroutines, invokes, Time, Input and the
//                        PlayerPrefs cache; keeps the scene builders (used between tests).
//   MakePrefab(go)       marks a tree as a prefab asset: never found, updated or awoken, kept across
//                        scene loads; Instantiate makes live copies. Call it in a scene builder (or on
//                        a tree whose scripts have not run), since AddComponent outside a builder
//                        runs Awake at once.
//   AllObjects()         the live in-scene GameObjects (not prefabs), in creation order.
//   LeaveNull(type, fields...)  names reference fields of a script type (and its subtypes) that the
//                        scene filling must leave null, as the inspector left them at None (runtime
//                        state such as a selected nation or the winner); kept across Reset.
//   ApplicationPause(b)  sends OnApplicationPause(b), as the phone does when the app goes to the
//                        background and back.
// While a scene builder runs, Awake/OnEnable are held back until the builder has run and the
// serialized references are filled (see Filler); then they run, then OnLevelWasLoaded. A script's
// exception is logged (Debug.LogException) and the loop goes on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>Game time of one frame, before timeScale.</summary>
		public static float Step = 1f / 30f;

		internal static readonly List<GameObject> objects = new List<GameObject> ();
		internal static bool inFrame;
		internal static bool building;
		internal static List<GameObject> buildObjects = new List<GameObject> ();
		static readonly List<Component> deferred = new List<Component> ();
		static readonly HashSet<Component> deferredSet = new HashSet<Component> (ReferenceEqualityComparer.Instance);
		static readonly List<(Object target, double due)> pendingDestroys = new List<(Object, double)> ();
		static readonly List<(MonoBehaviour target, string method, double due)> invokes = new List<(MonoBehaviour, string, double)> ();
		static double fixedTimeD;

		// ---- registry ----

		internal static void Register (GameObject go)
		{
			objects.Add (go);
			if (building)
				buildObjects.Add (go);
		}

		/// <summary>The live in-scene GameObjects (prefabs excluded), in creation order.</summary>
		public static GameObject[] AllObjects ()
		{
			var list = new List<GameObject> (objects.Count);
			foreach (GameObject go in objects)
				if (!go.destroyed && !go.isPrefab)
					list.Add (go);
			return list.ToArray ();
		}

		/// <summary>Marks the tree as a prefab asset and returns it.</summary>
		public static GameObject MakePrefab (GameObject go)
		{
			foreach (GameObject g in go.Subtree (true))
				g.isPrefab = true;
			go.transform.SetParent (null, false);
			return go;
		}

		public static void LeaveNull (Type componentType, params string[] fieldNames)
		{
			Filler.LeaveNull (componentType, fieldNames);
		}

		// ---- activation ----

		internal static void ComponentAdded (Component c, bool activate)
		{
			if (building) {
				deferred.Add (c);
				deferredSet.Add (c);
				return;
			}
			if (activate)
				Activate (c);
		}

		/// <summary>Awake (once) and OnEnable (if enabled) when the object is live and active.</summary>
		internal static void Activate (Component c)
		{
			var b = c as Behaviour;
			if (b == null || b.destroyed)
				return;
			GameObject go = b.gameObject;
			if (go == null || go.isPrefab || deferredSet.Contains (b) || !go.activeInHierarchy)
				return;
			if (!b.awoken) {
				b.awoken = true;
				Magic.Send (b, "Awake");
				if (b.destroyed || !go.activeInHierarchy)
					return;
			}
			if (b.enabledFlag && !b.enableCalled) {
				b.enableCalled = true;
				Magic.Send (b, "OnEnable");
			}
		}

		/// <summary>The object went inactive: OnDisable on its enabled scripts, their coroutines stop.</summary>
		internal static void Deactivated (GameObject go)
		{
			foreach (Component c in go.components.ToArray ()) {
				var b = c as Behaviour;
				if (b == null)
					continue;
				Coroutines.StopFor (b);
				if (b.enableCalled) {
					b.enableCalled = false;
					Magic.Send (b, "OnDisable");
				}
			}
		}

		/// <summary>Runs a scene builder with Awake/OnEnable held back, fills the serialized
		/// references of what it made, then wakes the new scripts.</summary>
		internal static void Build (Action builder)
		{
			building = true;
			buildObjects = new List<GameObject> ();
			try {
				try {
					builder ();
				} catch (Exception e) {
					Debug.LogException (e);
				}
				try {
					Filler.FillScene (buildObjects);
				} catch (Exception e) {
					Debug.LogException (e);
				}
			} finally {
				building = false;
			}
			Component[] toWake = deferred.ToArray ();
			deferred.Clear ();
			deferredSet.Clear ();
			foreach (Component c in toWake)
				Activate (c);
		}

		// ---- destruction ----

		internal static void ScheduleDestroy (Object obj, float delay)
		{
			pendingDestroys.Add ((obj, Time.timeD + delay));
		}

		internal static void DestroyNow (Object obj)
		{
			if (obj.destroyed)
				return;
			if (obj is GameObject go) {
				if (go.dying)
					return;
				List<GameObject> tree = go.Subtree (true);
				foreach (GameObject g in tree)
					g.dying = true;
				foreach (GameObject g in tree)
					if (g.activeInHierarchy)
						Deactivated (g);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray ())
						DestroyComponent (c);
				Transform parent = go.transform.parentTransform;
				if (parent != null)
					parent.children.Remove (go.transform);
				go.transform.parentTransform = null;
				foreach (GameObject g in tree) {
					g.destroyed = true;
					objects.Remove (g);
				}
			} else if (obj is Transform) {
				Debug.LogError ("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			} else if (obj is Component c) {
				if (c.gameObject != null)
					c.gameObject.components.Remove (c);
				DestroyComponent (c);
			} else
				obj.destroyed = true;
		}

		static void DestroyComponent (Component c)
		{
			if (c.destroyed)
				return;
			if (c is Behaviour b) {
				Coroutines.StopFor (b);
				if (b.enableCalled) {
					b.enableCalled = false;
					Magic.Send (b, "OnDisable");
				}
				if (b.awoken)
					Magic.Send (b, "OnDestroy");
			}
			c.destroyed = true;
		}

		internal static void ProcessDestroys ()
		{
			var due = pendingDestroys.Where (p => p.due <= Time.timeD + 1e-6).ToList ();
			pendingDestroys.RemoveAll (p => p.due <= Time.timeD + 1e-6);
			foreach (var p in due)
				DestroyNow (p.target);
		}

		/// <summary>Destroys every live object not kept by DontDestroyOnLoad (prefabs stay).</summary>
		internal static void DestroySceneObjects ()
		{
			foreach (GameObject go in objects.ToArray ())
				if (!go.destroyed && !go.isPrefab && go.transform.parentTransform == null && !go.dontDestroyOnLoad)
					DestroyNow (go);
		}

		// ---- invoke ----

		internal static void ScheduleInvoke (MonoBehaviour target, string method, float delay)
		{
			if (Magic.Find (target.GetType (), method, 0) == null) {
				Debug.LogError ("Trying to Invoke method: " + target.GetType ().Name + "." + method + " couldn't be called.");
				return;
			}
			invokes.Add ((target, method, Time.timeD + delay));
		}

		static void ProcessInvokes ()
		{
			var due = invokes.Where (i => i.due <= Time.timeD + 1e-6).OrderBy (i => i.due).ToList ();
			invokes.RemoveAll (i => i.due <= Time.timeD + 1e-6);
			foreach (var i in due)
				if (!i.target.destroyed)
					Magic.Send (i.target, i.method);
		}

		// ---- messages to every script ----

		static List<Behaviour> LiveBehaviours ()
		{
			var list = new List<Behaviour> ();
			foreach (GameObject go in objects.ToArray ())
				if (!go.destroyed && !go.isPrefab && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is Behaviour b && !b.destroyed)
							list.Add (b);
			return list;
		}

		/// <summary>Calls the named method (with the argument if it takes one) on every live script.</summary>
		internal static void Broadcast (string method, object arg)
		{
			foreach (Behaviour b in LiveBehaviours ()) {
				if (!(b is MonoBehaviour) || b.destroyed)
					continue;
				var m = arg == null ? Magic.Find (b.GetType (), method, 0) : Magic.FindMessage (b.GetType (), method, arg);
				if (m != null)
					Magic.Call (b, m, m.GetParameters ().Length == 0 ? null : new[] { arg });
			}
		}

		public static void ApplicationPause (bool paused)
		{
			Broadcast ("OnApplicationPause", paused);
		}

		// ---- the loop ----

		static void Each (List<Behaviour> list, string method, Func<Behaviour, bool> eligible)
		{
			foreach (Behaviour b in list) {
				if (b.destroyed || !eligible (b))
					continue;
				var m = Magic.Find (b.GetType (), method, 0);
				if (m != null)
					Magic.Call (b, m, null);
			}
		}

		static bool Running (Behaviour b)
		{
			return b.started && b.enableCalled && b.gameObject.activeInHierarchy;
		}

		/// <summary>When set (the host sets it), frames wait for real time to catch up with game
		/// time, so network answers arrive in the game time they take.</summary>
		public static bool Paced;
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew ();
		static double lag = double.NaN;
		static bool wasPaced;

		static void Pace ()
		{
			if (double.IsNaN (lag))
				lag = clock.Elapsed.TotalSeconds - Time.unscaledTimeD;
			double ahead = Time.unscaledTimeD + lag - clock.Elapsed.TotalSeconds;
			if (ahead > 0)
				System.Threading.Thread.Sleep ((int)(ahead * 1000));
			else
				lag -= ahead;
		}

		public static void Frame ()
		{
			// Pacing that resumes after unpaced frames paces from then on.
			if (Paced && !wasPaced)
				lag = double.NaN;
			wasPaced = Paced;
			if (Paced)
				Pace ();
			if (inFrame)
				throw new InvalidOperationException ("EngineLoop.Frame called during a frame");
			inFrame = true;
			try {
				Time.frameCount++;
				Time.unscaledTimeD += Step;
				Time.deltaTime = Step * Time.timeScale;
				Time.timeD += Time.deltaTime;
				Input.NextFrame ();

				List<Behaviour> live = LiveBehaviours ();
				foreach (Behaviour b in live) {
					if (b.destroyed || b.started || !b.enableCalled || !b.gameObject.activeInHierarchy)
						continue;
					b.started = true;
					Magic.Send (b, "Start");
				}

				live = LiveBehaviours ();
				float frameDelta = Time.deltaTime;
				while (Time.fixedDeltaTime > 0 && fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-6) {
					fixedTimeD += Time.fixedDeltaTime;
					Time.deltaTime = Time.fixedDeltaTime;
					Each (live, "FixedUpdate", Running);
				}
				Time.deltaTime = frameDelta;

				Each (live, "Update", Running);
				Coroutines.Step (false);
				ProcessInvokes ();
				Each (LiveBehaviours (), "LateUpdate", Running);
				Coroutines.Step (true);
				ProcessDestroys ();
			} finally {
				inFrame = false;
			}
			SceneManagement.SceneManager.ProcessPendingLoads (true);
		}

		public static void RunFrames (int n)
		{
			for (int i = 0; i < n && !Application.quitRequested; i++)
				Frame ();
		}

		/// <summary>Runs frames until that much unscaled game time has passed (or the app quits).</summary>
		public static void RunFor (float seconds)
		{
			double end = Time.unscaledTimeD + seconds;
			while (Time.unscaledTimeD < end - 1e-6 && !Application.quitRequested)
				Frame ();
		}

		/// <summary>Runs frames until cond holds (checked before each frame) or maxSeconds of
		/// unscaled game time have passed; returns cond's last value.</summary>
		public static bool RunUntil (Func<bool> cond, float maxSeconds)
		{
			double end = Time.unscaledTimeD + maxSeconds;
			while (true) {
				if (cond ())
					return true;
				if (Time.unscaledTimeD >= end - 1e-6 || Application.quitRequested)
					return cond ();
				Frame ();
			}
		}

		public static void Reset ()
		{
			inFrame = false;
			building = false;
			deferred.Clear ();
			deferredSet.Clear ();
			foreach (GameObject go in objects.ToArray ())
				if (!go.destroyed && go.transform.parentTransform == null)
					DestroyNow (go);
			objects.Clear ();
			buildObjects = new List<GameObject> ();
			Coroutines.all.Clear ();
			invokes.Clear ();
			pendingDestroys.Clear ();
			fixedTimeD = 0;
			SceneManagement.SceneManager.ResetState ();
			Time.Reset ();
			Input.Reset ();
			PlayerPrefs.ClearCache ();
			Application.quitRequested = false;
		}
	}
}
