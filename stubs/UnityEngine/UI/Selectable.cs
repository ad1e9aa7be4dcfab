// Stands in for Unity's UnityEngine.UI.Selectable: the base of the controls that can be made
// interactable or not.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>Whether a pointer could act on it now: active, enabled and interactable.</summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable && isActiveAndEnabled;
        }
    }
}
