// Stand-in for the Input System's ButtonControl: an axis of 0 (released) or 1 (pressed), as a
// gamepad button or a key.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : AxisControl
    {
        public ButtonControl(string name, string displayName, InputDevice device)
            : base(name, displayName, device, 0f, 1f)
        {
        }
    }
}
