// Stands in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: a UI element with a colour.
// Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
