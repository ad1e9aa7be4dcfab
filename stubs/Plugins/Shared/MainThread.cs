// Not a vendor's API: hands work from background tasks (BestHTTP's requests and WebSockets) to the
// engine's main thread. Posted actions run in the Update of a hidden runner object, made on demand
// and kept across scene loads, in the order they were posted; an action posted while the queue runs
// waits for the next frame.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace PluginStubs
{
    internal static class MainThread
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static MainThreadRunner runner;

        /// <summary>Makes the runner if there is none (or it was destroyed). Call on the main thread.</summary>
        public static void EnsureRunner()
        {
            if (runner != null) return;
            var go = new GameObject("[PluginMainThreadRunner]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<MainThreadRunner>();
        }

        /// <summary>Runs the action on a later frame, on the main thread. Any thread may call it.</summary>
        public static void Post(Action action)
        {
            queue.Enqueue(action);
        }

        internal static void RunPending()
        {
            int count = queue.Count;
            Action action;
            while (count-- > 0 && queue.TryDequeue(out action))
                action();
        }
    }

    internal sealed class MainThreadRunner : MonoBehaviour
    {
        void Update()
        {
            MainThread.RunPending();
        }
    }
}
