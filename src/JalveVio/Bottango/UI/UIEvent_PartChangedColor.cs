using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// A part was given a new colour.
    /// </summary>
    public class UIEvent_PartChangedColor : BaseEvent
    {
        public Part part;

        public UIEvent_PartChangedColor(Part part)
        {
            this.part = part;
        }
    }
}
