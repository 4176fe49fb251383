// Stand-in for the Input System's InputControlPath: "/Gamepad1/leftStickX" reads
// "leftStickX [Gamepad1]".
namespace UnityEngine.InputSystem
{
    public static class InputControlPath
    {
        public enum HumanReadableStringOptions
        {
            None
        }

        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            // Keeps raw path names and ignores options and control; the Input System shows control
            // display names instead.
            string[] parts = path.Trim('/').Split('/', 2);
            return parts.Length < 2 ? parts[0] : parts[1] + " [" + parts[0] + "]";
        }
    }
}
