using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Hides the control scheme editor.
    /// </summary>
    public class UIEvent_HideEditControlSchemeModal : BaseEvent
    {
    }
}
