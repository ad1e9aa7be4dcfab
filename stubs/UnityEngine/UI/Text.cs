// Stands in for Unity's UnityEngine.UI.Text: holds the string a label shows.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
