using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Asks the UI to show a modal that only informs the user.
    /// </summary>
    public class UIEvent_ShowGenericModal : BaseEvent
    {
        public GenericModalData modalData;

        public UIEvent_ShowGenericModal(GenericModalData modalData)
        {
            this.modalData = modalData;
        }
    }
}
