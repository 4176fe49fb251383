// Stand-in for the Input System's InputDeviceChange: what happened to a device.
namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected
    }
}
