using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when another animation clip is selected.
    /// </summary>
    public class UIEvent_BotAnimationClipSelected : BaseEvent
    {
    }
}
