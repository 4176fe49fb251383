using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// The user jogged animatables in the animate view: a keyframe at the selected frame takes the
    /// jogged targets. index is the sub-track of a dimensional target that changed.
    /// </summary>
    public class UIEvent_KeyframeEligableJogBegan : BaseEvent
    {
        public List<IAnimatableDriverTarget> targets;
        public int index;

        public UIEvent_KeyframeEligableJogBegan(List<IAnimatableDriverTarget> targets, int index)
        {
            this.targets = targets;
            this.index = index;
        }
    }
}
