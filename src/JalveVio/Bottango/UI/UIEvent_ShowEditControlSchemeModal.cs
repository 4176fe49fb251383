using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Shows the control scheme editor.
    /// </summary>
    public class UIEvent_ShowEditControlSchemeModal : BaseEvent
    {
    }
}
