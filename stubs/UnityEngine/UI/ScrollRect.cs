// Stands in for Unity's UnityEngine.UI.ScrollRect: holds the content it scrolls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }
    }
}
