// Stand-in for the Input System's InputDevice: a gamepad, a keyboard or another device, holding
// its controls. A test or the host builds one and adds it with InputSystem.AddDevice.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        public List<InputControl> allControls = new List<InputControl>();

        public InputDevice(string name) : base(name, name, null)
        {
        }
    }
}
