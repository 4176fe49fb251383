using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the user changes how a reference media part stands in the scene.
    /// </summary>
    public class UIEvent_ReferenceMediaDisplayTypeChanged : BaseEvent
    {
        public ReferenceMedia referenceMedia;

        public UIEvent_ReferenceMediaDisplayTypeChanged(ReferenceMedia referenceMedia)
        {
            this.referenceMedia = referenceMedia;
        }
    }
}
