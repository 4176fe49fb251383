using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// A part changed as the hierarchy shows it (its name).
    /// </summary>
    public class UIEvent_PartChangedForHierarchy : BaseEvent
    {
        public Part part;

        public UIEvent_PartChangedForHierarchy(Part part)
        {
            this.part = part;
        }
    }
}
