// Stands in for Unity's UnityEngine.Events.UnityEvent and UnityEvent<T0>: a list of listeners that
// Invoke calls in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null) listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            // A copy, so a listener may add or remove listeners while the event runs.
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            if (call != null) listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
                call(arg0);
        }
    }
}
