using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when markers are taken off a track.
    /// </summary>
    public class UIEvent_AnimationMarkersRemoved : BaseEvent
    {
        public List<AnimationMarker> markers;

        public UIEvent_AnimationMarkersRemoved(List<AnimationMarker> markers)
        {
            this.markers = markers;
        }
    }
}
