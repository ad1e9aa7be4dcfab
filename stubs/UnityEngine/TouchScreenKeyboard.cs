// Stands in for Unity's TouchScreenKeyboard and TouchScreenKeyboardType. There is no on-screen
// keyboard: an opened one stays open with its starting text until it is closed.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
    }

    public class TouchScreenKeyboard
    {
        public string text { get; set; }

        public bool active { get; set; }

        /// <summary>True once the user has finished; no user types here, so it stays false.</summary>
        public bool done { get; private set; }

        private TouchScreenKeyboard(string text)
        {
            this.text = text ?? "";
            active = true;
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            return new TouchScreenKeyboard(text);
        }
    }
}
