// Stand-in for the Input System's DpadAxisControl: the x or y axis of a d-pad, a digital axis that
// reads -1, 0 or 1.
namespace UnityEngine.InputSystem.Controls
{
    public class DpadAxisControl : AxisControl
    {
        public DpadAxisControl(string name, string displayName, InputDevice device)
            : base(name, displayName, device, -1f, 1f)
        {
        }
    }
}
