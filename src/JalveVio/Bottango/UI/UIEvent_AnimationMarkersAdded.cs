using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when markers are put on a track.
    /// </summary>
    public class UIEvent_AnimationMarkersAdded : BaseEvent
    {
        public List<AnimationMarker> markers;

        public UIEvent_AnimationMarkersAdded(List<AnimationMarker> markers)
        {
            this.markers = markers;
        }
    }
}
