// Stands in for Unity's UnityEngine.UI.InputField: holds its text; a new text calls the
// onValueChanged listeners. It is focused while it is the EventSystem's selected object.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";

        public SubmitEvent onEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (m_Text == newText) return;
                m_Text = newText;
                onValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused
        {
            get { return IsInteractable() && EventSystem.IsSelected(gameObject); }
        }

        /// <summary>Focuses the field by making it the selected object.</summary>
        public void ActivateInputField()
        {
            if (!IsInteractable()) return;
            EventSystem.current.SetSelectedGameObject(gameObject, null);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }
    }
}
