using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when undo reverts a command state or redo applies it again.
    /// </summary>
    public class UIEvent_UndoStackChanged : BaseEvent
    {
        public enum StackChangeType
        {
            Apply,
            Revert
        }

        public ICommandState commandState;
        public StackChangeType stackChangeType;

        public UIEvent_UndoStackChanged(ICommandState commandState, StackChangeType stackChangeType)
        {
            this.commandState = commandState;
            this.stackChangeType = stackChangeType;
        }
    }
}
