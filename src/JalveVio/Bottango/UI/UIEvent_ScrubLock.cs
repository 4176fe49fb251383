using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Locks scrubbing while the parts jog from one frame to another for a duration (seconds).
    /// </summary>
    public class UIEvent_ScrubLock : BaseEvent
    {
        public float duration;
        public int previousFrame;
        public int selectedFrame;

        public UIEvent_ScrubLock(float duration, int previousFrame, int selectedFrame)
        {
            this.duration = duration;
            this.previousFrame = previousFrame;
            this.selectedFrame = selectedFrame;
        }
    }
}
