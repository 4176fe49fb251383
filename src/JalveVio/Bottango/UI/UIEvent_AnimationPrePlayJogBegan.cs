using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the parts begin to jog to the start before play.
    /// </summary>
    public class UIEvent_AnimationPrePlayJogBegan : BaseEvent
    {
    }
}
