// Stand-in for Unity's SceneManager and Scene. There are no scene files: the host registers a
// builder per scene (SceneManager.RegisterBuilder, the stand-in's own call), which creates the
// scene's objects. Loading destroys every object not kept by DontDestroyOnLoad (prefabs stay),
// makes the scene active, runs its builder (see EngineLoop.Build: references filled, then Awake and
// OnEnable), then sends OnLevelWasLoaded(buildIndex) to every live script. LoadScene runs at once
// when called outside a frame, and at the end of the frame when called from a script during one
// (as Unity loads at the end of the frame). LoadSceneAsync loads at the end of a frame once
// allowSceneActivation is true; its operation is then done.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string sceneName;
		readonly int index;

		internal Scene (string name, int buildIndex)
		{
			sceneName = name;
			index = buildIndex;
		}

		public string name {
			get { return sceneName; }
		}

		public int buildIndex {
			get { return sceneName == null ? -1 : index; }
		}
	}

	public static class SceneManager
	{
		sealed class Entry
		{
			public string name;
			public int index;
			public Action build;
		}

		sealed class LoadOperation : AsyncOperation
		{
			public Entry entry;

			public void Done ()
			{
				SetDone ();
			}
		}

		static readonly Dictionary<string, Entry> byName = new Dictionary<string, Entry> ();
		static readonly Dictionary<int, Entry> byIndex = new Dictionary<int, Entry> ();
		static readonly List<Entry> pending = new List<Entry> ();
		static readonly List<LoadOperation> asyncPending = new List<LoadOperation> ();
		static Scene active;
		static bool loading;

		/// <summary>Registers the code that builds a scene (the stand-in's own call, not Unity's).</summary>
		public static void RegisterBuilder (string sceneName, int buildIndex, Action build)
		{
			var e = new Entry { name = sceneName, index = buildIndex, build = build };
			byName [sceneName] = e;
			byIndex [buildIndex] = e;
		}

		public static Scene GetActiveScene ()
		{
			return active;
		}

		public static void LoadScene (string sceneName)
		{
			Entry e;
			if (sceneName == null || !byName.TryGetValue (sceneName, out e)) {
				Debug.LogError ("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			Request (e);
		}

		public static void LoadScene (int sceneBuildIndex)
		{
			Entry e;
			if (!byIndex.TryGetValue (sceneBuildIndex, out e)) {
				Debug.LogError ("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Request (e);
		}

		public static AsyncOperation LoadSceneAsync (string sceneName)
		{
			Entry e;
			if (sceneName == null || !byName.TryGetValue (sceneName, out e)) {
				Debug.LogError ("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			var op = new LoadOperation { entry = e };
			op.SetProgress (0.9f);
			asyncPending.Add (op);
			return op;
		}

		static void Request (Entry e)
		{
			if (EngineLoop.inFrame || loading) {
				pending.Add (e);
				return;
			}
			Load (e);
			ProcessPendingLoads (false);
		}

		static void Load (Entry e)
		{
			loading = true;
			try {
				EngineLoop.DestroySceneObjects ();
				active = new Scene (e.name, e.index);
				EngineLoop.Build (e.build);
				EngineLoop.Broadcast ("OnLevelWasLoaded", e.index);
				// What the new scene's scripts destroyed in Awake is gone before their first frame.
				EngineLoop.ProcessDestroys ();
			} finally {
				loading = false;
			}
		}

		/// <summary>Runs the loads asked for meanwhile; at the end of a frame also the async loads
		/// whose activation is allowed.</summary>
		internal static void ProcessPendingLoads (bool endOfFrame)
		{
			while (true) {
				if (pending.Count > 0) {
					Entry e = pending [0];
					pending.RemoveAt (0);
					Load (e);
					continue;
				}
				LoadOperation op = endOfFrame ? asyncPending.Find (o => o.allowSceneActivation) : null;
				if (op == null)
					return;
				asyncPending.Remove (op);
				Load (op.entry);
				op.Done ();
			}
		}

		internal static void ResetState ()
		{
			pending.Clear ();
			asyncPending.Clear ();
			active = default(Scene);
			loading = false;
		}
	}
}
