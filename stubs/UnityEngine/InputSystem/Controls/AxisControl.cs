// Stand-in for the Input System's AxisControl: a float control clamped to clampMin..clampMax
// (0..1 for a trigger, -1..1 for a stick axis).
namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl
    {
        public float clampMin;
        public float clampMax;

        public AxisControl(string name, string displayName, InputDevice device, float clampMin, float clampMax)
            : base(name, displayName, device)
        {
            this.clampMin = clampMin;
            this.clampMax = clampMax;
        }
    }
}
