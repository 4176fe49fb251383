// Stand-in for the game engine's EventSystems.EventTrigger: a component that, for each pointer event
// its object gets, calls the callbacks of its entries of that kind (here presses and releases).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        // Not copied with the object: entries are added to each copy.
        [System.NonSerialized]
        public List<Entry> triggers = new List<Entry>();

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerDown, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerUp, eventData);
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.FindAll(e => e.eventID == id))
            {
                entry.callback.Invoke(eventData);
            }
        }
    }
}
