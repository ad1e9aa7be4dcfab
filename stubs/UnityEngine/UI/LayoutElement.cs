// Stands in for Unity's UnityEngine.UI.LayoutElement: holds the size a layout should give it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_PreferredHeight = -1f;

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }
    }
}
