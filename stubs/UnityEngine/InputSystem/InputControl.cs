// Stand-in for the Input System's InputControl: one control of a device (a stick axis, a button, a
// key). Its value is what the device last reported; a test or the host sets it (stand-in only).
namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; protected set; }
        public string displayName { get; protected set; }
        public InputDevice device { get; protected set; }

        /// <summary>
        /// The control's path: "/" device name "/" control name.
        /// </summary>
        public string path => device == this ? "/" + name : device.path + "/" + name;

        /// <summary>
        /// The value the device last reported (stand-in only: set by a test or the host).
        /// </summary>
        public float value;

        protected InputControl(string name, string displayName, InputDevice device)
        {
            this.name = name;
            this.displayName = displayName;
            this.device = device ?? this as InputDevice;
        }
    }
}
