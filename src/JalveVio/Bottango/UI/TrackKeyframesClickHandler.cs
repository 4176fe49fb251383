using UnityEngine;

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

        public void Dispose()
        {
            view = null;
            nextPassDownInteractionHandler = null;
        }
    }
}
