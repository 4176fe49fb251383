using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Moves the playhead to a playtime (seconds) without jogging the parts.
    /// </summary>
    public class UIEvent_ScrubToPlaytime : BaseEvent
    {
        public float playtime;

        public UIEvent_ScrubToPlaytime(float playtime)
        {
            this.playtime = playtime;
        }
    }
}
