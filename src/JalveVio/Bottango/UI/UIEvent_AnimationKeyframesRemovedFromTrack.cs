/*
 * Holds a track and the keyframes removed from it. Unlike the keyframes-changed event, it has no
 * constructor that takes a single keyframe.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when keyframes are taken off a track.
    /// </summary>
    public class UIEvent_AnimationKeyframesRemovedFromTrack : BaseEvent
    {
        public BotAnimationTrack animationTrack;
        public List<BotKeyframe> keyframes;

        public UIEvent_AnimationKeyframesRemovedFromTrack(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes)
        {
            this.animationTrack = animationTrack;
            // The list is kept by reference, so a sender that changes it later changes what
            // responders see.
            this.keyframes = keyframes;
        }
    }
}
