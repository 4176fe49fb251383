using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Asks to move the playhead to a playtime (seconds) or a frame, jogging the parts there; play or
    /// record may follow once the jog completes.
    /// </summary>
    public class UIEvent_AttemptSetPlaytime : BaseEvent
    {
        public float playtime;
        public int frame;
        public bool usePlaytime;
        public bool isScrubDrag;
        public bool isAPICalled;
        public bool playAudioPreview;
        public bool playOnComplete;
        public bool recordOnComplete;

        public UIEvent_AttemptSetPlaytime(float playtime, bool isScrubDrag)
        {
            this.playtime = playtime;
            this.usePlaytime = true;
            this.isScrubDrag = isScrubDrag;
        }
    }
}
