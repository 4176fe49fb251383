using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// A video effector's picture is to be shown again: a keyframe of it plays or is scrubbed to.
    /// </summary>
    public class UIEvent_VideoEffectorResumeDisplay : BaseEvent
    {
        public BotVideoEffector videoEffector;

        public UIEvent_VideoEffectorResumeDisplay(BotVideoEffector effector)
        {
            videoEffector = effector;
        }
    }
}
