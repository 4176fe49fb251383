using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Shows the choice of input for the control being edited.
    /// </summary>
    public class UIEvent_ShowControlInputSelectionModal : BaseEvent
    {
        public LiveControlMapEditInstance editInstance;

        public UIEvent_ShowControlInputSelectionModal(LiveControlMapEditInstance editInstance)
        {
            this.editInstance = editInstance;
        }
    }
}
