using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent for each message added to the program's log.
    /// </summary>
    public class UIEvent_LogUpdated : BaseEvent
    {
        public LogMessage newMessage;

        public UIEvent_LogUpdated(LogMessage newMessage)
        {
            this.newMessage = newMessage;
        }
    }
}
