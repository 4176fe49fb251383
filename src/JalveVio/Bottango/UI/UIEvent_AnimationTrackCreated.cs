using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a track is added to the selected clip.
    /// </summary>
    public class UIEvent_AnimationTrackCreated : BaseEvent
    {
        public BotAnimationTrack track;

        public UIEvent_AnimationTrackCreated(BotAnimationTrack track)
        {
            this.track = track;
        }
    }
}
