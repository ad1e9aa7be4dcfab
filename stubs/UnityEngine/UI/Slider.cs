// Stands in for Unity's UnityEngine.UI.Slider: a value kept between minValue and maxValue; a new
// value calls the onValueChanged listeners.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); }
        }

        public float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            // Unlike Unity's Slider, there is no wholeNumbers setting, so the value is never
            // rounded.
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == clamped) return;
            m_Value = clamped;
            onValueChanged.Invoke(m_Value);
        }
    }
}
