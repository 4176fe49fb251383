/*
 * Carries the track that gained keyframes, and those keyframes, to event responders;
 * AnimationKeyframesView redraws only the row whose track is this track or this track's parent
 * dimensional track.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when new keyframes are put on a track.
    /// </summary>
    public class UIEvent_AnimationKeyframesAddedToTrack : BaseEvent
    {
        public BotAnimationTrack animationTrack;
        public List<BotKeyframe> keyframes;

        public UIEvent_AnimationKeyframesAddedToTrack(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes)
        {
            this.animationTrack = animationTrack;
            this.keyframes = keyframes;
        }
    }
}
