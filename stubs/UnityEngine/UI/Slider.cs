// Stand-in for the game engine's UI.Slider: a value between its limits, set by dragging (value,
// which tells onValueChanged) or by code (SetValueWithoutNotify).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : UIBehaviour
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public float minValue = 0f;
        public float maxValue = 1f;
        // Not copied with the object: listeners are added to each copy.
        [System.NonSerialized]
        public SliderEvent onValueChanged = new SliderEvent();
        private float m_Value;

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (newValue == m_Value)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }
    }
}
