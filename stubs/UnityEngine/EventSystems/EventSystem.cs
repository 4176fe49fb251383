// Stand-in for the game engine's EventSystem, which reads the mouse and hands its presses, drags
// and releases to the UI object under it. The stand-in has no mouse: the host or a test moves the
// pointer with Press, MoveTo and Release (stand-in only). The object under the pointer is the top
// active graphic whose rect holds the point (a later object in the hierarchy is drawn on top); each
// event goes to the first object from there up its parents that has a handler for it. The first
// move after a press begins a drag.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        private static GameObject pressed;
        private static GameObject dragged;
        private static bool dragging;

        public static void Press(Vector2 position)
        {
            GameObject under = Under(position);
            PointerEventData eventData = new PointerEventData { position = position };
            pressed = Send<IPointerDownHandler>(under, handler => handler.OnPointerDown(eventData));
            dragged = Send<IDragHandler>(under, null);
            dragging = false;
        }

        public static void MoveTo(Vector2 position)
        {
            PointerEventData eventData = new PointerEventData { position = position };
            if (dragged != null && !dragging)
            {
                dragging = true;
                Send<IBeginDragHandler>(dragged, handler => handler.OnBeginDrag(eventData));
            }
            Send<IDragHandler>(dragged, handler => handler.OnDrag(eventData));
        }

        public static void Release(Vector2 position)
        {
            PointerEventData eventData = new PointerEventData { position = position };
            Send<IPointerUpHandler>(pressed, handler => handler.OnPointerUp(eventData));
            if (dragging)
            {
                Send<IEndDragHandler>(dragged, handler => handler.OnEndDrag(eventData));
            }
            pressed = dragged = null;
            dragging = false;
        }

        /// <summary>
        /// Calls the handlers of the first object from the given one up its parents that has any,
        /// and gives that object.
        /// </summary>
        private static GameObject Send<T>(GameObject gameObject, Action<T> call)
        {
            for (Transform transform = gameObject?.transform; transform != null; transform = transform.parent)
            {
                List<T> handlers = transform.gameObject.GetComponents<Component>().Where(c => c is Behaviour b && b.isActiveAndEnabled).OfType<T>().ToList();
                if (handlers.Count > 0)
                {
                    handlers.ForEach(handler => call?.Invoke(handler));
                    return transform.gameObject;
                }
            }
            return null;
        }

        private static GameObject Under(Vector2 point)
        {
            Graphic top = null;
            foreach (Graphic graphic in Object.FindObjectsOfType<Graphic>().Where(g => g.isActiveAndEnabled && g.rectTransform != null))
            {
                Rect rect = graphic.rectTransform.rect;
                Vector3 pivot = graphic.transform.position;
                bool holds = point.x >= pivot.x + rect.x && point.x <= pivot.x + rect.x + rect.width && point.y >= pivot.y + rect.y && point.y <= pivot.y + rect.y + rect.height;
                if (holds && (top == null || DrawnAfter(DrawOrder(graphic.transform), DrawOrder(top.transform))))
                {
                    top = graphic;
                }
            }
            return top?.gameObject;
        }

        /// <summary>
        /// The place of an object in drawing order: its root's place among all objects, then its
        /// sibling index at each level down.
        /// </summary>
        private static List<int> DrawOrder(Transform transform)
        {
            List<int> order = new List<int>();
            for (; transform.parent != null; transform = transform.parent)
            {
                order.Insert(0, transform.GetSiblingIndex());
            }
            order.Insert(0, GameObject.all.IndexOf(transform.gameObject));
            return order;
        }

        private static bool DrawnAfter(List<int> order, List<int> other)
        {
            for (int i = 0; i < Math.Min(order.Count, other.Count); i++)
            {
                if (order[i] != other[i])
                {
                    return order[i] > other[i];
                }
            }
            return order.Count > other.Count;
        }
    }
}
