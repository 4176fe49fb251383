using UnityEngine;
using UnityEngine.EventSystems;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Takes the pointer on a track's combined keyframe view; what it does not use goes on to
    /// nextPassDownInteractionHandler. A locked handler takes no keyframe.
    /// </summary>
    public class TrackKeyframesClickHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public IPassDownInteractionHandler nextPassDownInteractionHandler;

        private ConsolidatedTrackKeyframesView view;
        private bool interactionLocked;
        private IFrameContainer pressedFrame;
        private PointerEventData press;

        public void Configure(ConsolidatedTrackKeyframesView view)
        {
            this.view = view;
        }

        public void LockInteraction(bool locked)
        {
            interactionLocked = locked;
        }

        /// <summary>
        /// A press on a keyframe's square takes it; a press anywhere else goes on, as does all that follows it.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            IFrameContainer frame = interactionLocked || view.keyframes == null ? null : KeyframeUnder(PositionInRow(eventData));
            pressedFrame = null;
            if (frame != null)
            {
                HandlePointerDownOnFrame(frame, eventData);
            }
            else
            {
                nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.PointerDown, eventData);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (pressedFrame == null)
            {
                nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.PointerUp, eventData);
            }
        }

        /// <summary>
        /// The keyframe whose square holds the point; in the graph a key's square sits at its value's height.
        /// </summary>
        private IFrameContainer KeyframeUnder(Vector2 position)
        {
            float half = (view.keyframeWidth + view.visualSizeOffset) / 2f;
            GraphTrackHandlesView graph = GetComponent<GraphTrackHandlesView>();
            for (int frame = 0; frame < view.keyframes.Length; frame++)
            {
                MovementKeyframe movement = view.keyframes[frame] as MovementKeyframe;
                if (view.keyframes[frame] != null && Mathf.Abs(frame * view.xSpacing - position.x) <= half
                    && (graph == null || movement == null || Mathf.Abs(graph.GetKeyframePosition(movement).y - position.y) <= half))
                {
                    return view.keyframes[frame];
                }
            }
            return null;
        }

        /// <summary>
        /// A press on a keyframe selects it, and a drag from it moves the selection (KeyframeDragHandler).
        /// </summary>
        public void HandlePointerDownOnFrame(IFrameContainer frame, PointerEventData eventData)
        {
            if (!interactionLocked)
            {
                pressedFrame = frame;
                press = eventData;
                view.dataProvider.HandleTrackClickPointerDown(frame);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (pressedFrame != null)
            {
                // Timed and valued from the frame and height under the press, so a key dragged by
                // a bar away from it, or pressed above it, moves as far as the pointer does.
                Vector2 position = PositionInRow(press);
                KeyframeDragHandler.Instance.HandleDragStart(position, true, Mathf.RoundToInt(position.x / view.xSpacing), (view.parentKeyframesView as AnimationKeyframesView_Graph)?.GetMovementFromYPositionInRect(position.y) ?? 0f);
            }
            else
            {
                nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.BeginDrag, eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (pressedFrame != null)
            {
                KeyframeDragHandler.Instance.HandleDrag(PositionInRow(eventData));
            }
            else
            {
                nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.Drag, eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (pressedFrame != null)
            {
                KeyframeDragHandler.Instance.HandleDragEnd();
                pressedFrame = null;
            }
            else
            {
                nextPassDownInteractionHandler?.HandleInteraction(EventTriggerType.EndDrag, eventData);
            }
        }

        /// <summary>
        /// The pointer in the row, from its bottom-left corner (the clip's start).
        /// </summary>
        private Vector2 PositionInRow(PointerEventData eventData)
        {
            RectTransform rect = view.transform as RectTransform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, null, out Vector2 local);
            return local - new Vector2(rect.rect.x, rect.rect.y);
        }

        public void Dispose()
        {
            view = null;
            nextPassDownInteractionHandler = null;
        }
    }
}
