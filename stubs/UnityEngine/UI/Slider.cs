// Stand-in for the game engine's UI.Slider: a value between its limits, set by the pointer pressed or
// dragged along its rect from left (minValue) to right (maxValue), by value (both tell
// onValueChanged) or by code (SetValueWithoutNotify).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : UIBehaviour, IPointerDownHandler, IDragHandler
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

        public void OnPointerDown(PointerEventData eventData)
        {
            OnDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Rect rect = (transform as RectTransform).rect;
            value = Mathf.Lerp(minValue, maxValue, (eventData.position.x - transform.position.x - rect.x) / rect.width);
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
