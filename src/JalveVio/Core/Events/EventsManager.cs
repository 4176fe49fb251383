using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Core.Events
{
    /// <summary>
    /// Hands each sent event to every registered responder, in the order they registered, and keeps
    /// the last event sent of each type.
    /// </summary>
    public class EventsManager : MonoBehaviour
    {
        #region SingeltonPatter
        private static EventsManager _instance;
        public static EventsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<EventsManager>();
                }
                return _instance;
            }
        }
        #endregion

        private List<IEventResponder> responders = new List<IEventResponder>();
        private Dictionary<Type, BaseEvent> lastSentEvents = new Dictionary<Type, BaseEvent>();

        /// <summary>
        /// Registers the responder, or removes it when register is false.
        /// </summary>
        public void RegisterResponder(IEventResponder responder, bool register = true)
        {
            if (register && !responders.Contains(responder))
            {
                responders.Add(responder);
            }
            else if (!register)
            {
                responders.Remove(responder);
            }
        }

        /// <summary>
        /// Responders registered or removed while an event is handled take effect from the next
        /// event.
        /// </summary>
        public void SendEvent(BaseEvent baseEvent)
        {
            lastSentEvents[baseEvent.GetType()] = baseEvent;
            foreach (IEventResponder responder in responders.ToArray())
            {
                responder.HandleEvent(baseEvent);
            }
        }

        public T GetLastSentEvent<T>() where T : BaseEvent
        {
            return lastSentEvents.TryGetValue(typeof(T), out BaseEvent baseEvent) ? (T)baseEvent : null;
        }
    }
}
