// Stands in for Unity's UnityEngine.EventSystems.ExecuteEvents: sends an event to the handlers on
// one GameObject.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler =
            (handler, eventData) => handler.OnPointerClick(eventData as PointerEventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler
        {
            get { return s_PointerClickHandler; }
        }

        /// <summary>
        /// Calls the function on every active and enabled component of the target that implements
        /// T; true when there was at least one.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                if (!(component is T)) continue;
                var behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled) continue;
                handlers.Add((T)(object)component);
            }
            foreach (T handler in handlers)
                functor(handler, eventData);
            return handlers.Count > 0;
        }
    }
}
