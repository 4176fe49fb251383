// Stand-in for the Input System's InputSystem: the devices present and the device-change event.
// AddDevice and RemoveDevice stand for plugging a device in and pulling it out.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static readonly List<InputDevice> devices = new List<InputDevice>();
        private static readonly List<InputDevice> seen = new List<InputDevice>();

        public static void AddDevice(InputDevice device)
        {
            devices.Add(device);
            bool known = seen.Contains(device);
            if (!known)
            {
                seen.Add(device);
            }
            onDeviceChange?.Invoke(device, known ? InputDeviceChange.Reconnected : InputDeviceChange.Added);
        }

        public static void RemoveDevice(InputDevice device)
        {
            devices.Remove(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Disconnected);
        }

        /// <summary>
        /// The control at a path ("/device/control"), among the devices present; null if none.
        /// </summary>
        internal static InputControl FindControl(string path)
        {
            foreach (InputDevice device in devices)
            {
                foreach (InputControl control in device.allControls)
                {
                    if (string.Equals(control.path, path, StringComparison.OrdinalIgnoreCase))
                    {
                        return control;
                    }
                }
            }
            return null;
        }
    }
}
