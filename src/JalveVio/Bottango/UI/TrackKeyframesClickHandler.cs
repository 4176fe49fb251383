using UnityEngine;
using UnityEngine.EventSystems;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Takes the pointer on a track's combined keyframe view; what it does not use goes on to
    /// nextPassDownInteractionHandler. A locked handler takes nothing.
    /// </summary>
    public class TrackKeyframesClickHandler : MonoBehaviour
    {
        public IPassDownInteractionHandler nextPassDownInteractionHandler;

        private ConsolidatedTrackKeyframesView view;
        private bool interactionLocked;
        private IFrameContainer pressedFrame;

        public void Configure(ConsolidatedTrackKeyframesView view)
        {
            this.view = view;
        }

        public void LockInteraction(bool locked)
        {
            interactionLocked = locked;
        }

        /// <summary>
        /// A press on a keyframe selects it, and a drag from it moves the selection (KeyframeDragHandler).
        /// </summary>
        public void HandlePointerDownOnFrame(IFrameContainer frame, PointerEventData eventData)
        {
            if (!interactionLocked)
            {
                pressedFrame = frame;
                view.dataProvider.HandleTrackClickPointerDown(frame);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (pressedFrame != null)
            {
                // Timed from the frame under the pointer, so a key dragged by a bar away from it
                // moves as far as the pointer does.
                Vector2 position = PositionInRow(eventData);
                KeyframeDragHandler.Instance.HandleDragStart(position, true, Mathf.RoundToInt(position.x / view.xSpacing), (pressedFrame as MovementKeyframe)?.Movement ?? 0f);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (pressedFrame != null)
            {
                KeyframeDragHandler.Instance.HandleDrag(PositionInRow(eventData));
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (pressedFrame != null)
            {
                KeyframeDragHandler.Instance.HandleDragEnd();
                pressedFrame = null;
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
