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

        public void Configure(ConsolidatedTrackKeyframesView view)
        {
            this.view = view;
        }

        public void LockInteraction(bool locked)
        {
            interactionLocked = locked;
        }

        /// <summary>
        /// A press on a keyframe selects it.
        /// </summary>
        public void HandlePointerDownOnFrame(IFrameContainer frame, PointerEventData eventData)
        {
            if (!interactionLocked)
            {
                view.dataProvider.HandleTrackClickPointerDown(frame);
            }
        }

        // Dragging keyframes goes to KeyframeDragHandler, which comes into the build with the
        // player (issue 8's drag job).
        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }

        public void Dispose()
        {
            view = null;
            nextPassDownInteractionHandler = null;
        }
    }
}
