// Stands in for Unity's UnityEngine.UI.Scrollbar: a value kept between 0 and 1 and a handle size;
// a new value calls the onValueChanged listeners.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(m_Value);
            }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }
    }
}
