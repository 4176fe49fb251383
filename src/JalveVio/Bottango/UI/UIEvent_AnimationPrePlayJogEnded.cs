using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the jog to the start before play has ended.
    /// </summary>
    public class UIEvent_AnimationPrePlayJogEnded : BaseEvent
    {
    }
}
