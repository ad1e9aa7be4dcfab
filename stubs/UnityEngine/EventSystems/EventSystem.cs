// Stands in for Unity's UnityEngine.EventSystems.EventSystem: holds the selected object. There is
// no pointer, so nothing is ever under it.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;

        private GameObject m_CurrentSelected;

        /// <summary>
        /// The enabled EventSystem. A scene with UI always has one, so when none is enabled a new
        /// one is made on its own object.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
            set { s_Current = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        protected virtual void OnEnable()
        {
            s_Current = this;
        }

        protected virtual void OnDisable()
        {
            if (s_Current == this) s_Current = null;
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            m_CurrentSelected = selected;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        /// <summary>No pointer is ever over a UI object here.</summary>
        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        /// <summary>Whether go is the selected object, without making an EventSystem.</summary>
        internal static bool IsSelected(GameObject go)
        {
            return s_Current != null && go != null && s_Current.m_CurrentSelected == go;
        }
    }
}
