// Stands in for Unity's Renderer: a component that would draw its object; here it only holds
// whether it is enabled.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
    }
}
