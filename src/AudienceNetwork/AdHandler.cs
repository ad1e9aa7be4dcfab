using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AudienceNetwork
{
    /// <summary>
    /// Runs queued actions on Unity's main thread in Update, so SDK callbacks from other threads
    /// can touch Unity objects.
    /// </summary>
    public class AdHandler : MonoBehaviour
    {
        /// <summary>
        /// The queue is static, so every handler shares it and whichever instance updates first
        /// runs all pending actions.
        /// </summary>
        private static readonly Queue<Action> executeOnMainThreadQueue = new Queue<Action>();

        public AdHandler() { }

        public void executeOnMainThread(Action action)
        {
            lock (executeOnMainThreadQueue)
            {
                executeOnMainThreadQueue.Enqueue(action);
            }
        }

        void Update()
        {
            // Actions queued while this loop runs are also run in the same frame.
            // SDK callbacks enqueue from other threads, so Enqueue and Dequeue take the queue's
            // lock; only this loop on the main thread removes entries, and each action runs after
            // the lock is released.
            while (executeOnMainThreadQueue.Count > 0)
            {
                Action action;
                lock (executeOnMainThreadQueue)
                {
                    action = executeOnMainThreadQueue.Dequeue();
                }
                action.Invoke();
            }
        }

        public void removeFromParent()
        {
            Destroy(this);
        }
    }
}
