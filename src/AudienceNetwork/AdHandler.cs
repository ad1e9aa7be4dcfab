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
            executeOnMainThreadQueue.Enqueue(action);
        }

        void Update()
        {
            // Actions queued while this loop runs are also run in the same frame.
            while (executeOnMainThreadQueue.Count > 0)
            {
                executeOnMainThreadQueue.Dequeue().Invoke();
            }
        }

        public void removeFromParent()
        {
            Destroy(this);
        }
    }
}
