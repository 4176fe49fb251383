using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when keyframes already on a track change; timeChanged is true when they moved to other
    /// frames, false when only their values changed.
    /// </summary>
    public class UIEvent_AnimationKeyframesChanged : BaseEvent
    {
        public BotAnimationTrack animationTrack;
        public List<BotKeyframe> keyframes;
        public bool timeChanged;

        public UIEvent_AnimationKeyframesChanged(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes, bool timeChanged)
        {
            this.animationTrack = animationTrack;
            this.keyframes = keyframes;
            this.timeChanged = timeChanged;
        }

        public UIEvent_AnimationKeyframesChanged(BotKeyframe keyframe, bool timeChanged)
            : this(keyframe.animationTrack, new List<BotKeyframe> { keyframe }, timeChanged)
        {
        }
    }
}
