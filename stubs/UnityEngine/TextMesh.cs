// Stands in for Unity's TextMesh: holds the text it would draw in the world.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
