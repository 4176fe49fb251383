using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when all hardware is set live or not live.
    /// </summary>
    public class UIEvent_MasterLiveStateChanged : BaseEvent
    {
        public bool live;

        public UIEvent_MasterLiveStateChanged(bool live)
        {
            this.live = live;
        }
    }
}
