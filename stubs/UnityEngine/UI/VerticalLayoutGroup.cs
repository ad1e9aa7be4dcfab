// Stands in for Unity's UnityEngine.UI.VerticalLayoutGroup: holds the spacing between its
// children. Nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : UIBehaviour
    {
        [SerializeField] private float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }
}
