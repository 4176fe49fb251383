using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// A video effector's picture is to be hidden: no keyframe of it is playing.
    /// </summary>
    public class UIEvent_VideoEffectorPauseDisplay : BaseEvent
    {
        public BotVideoEffector videoEffector;

        public UIEvent_VideoEffectorPauseDisplay(BotVideoEffector effector)
        {
            videoEffector = effector;
        }
    }
}
