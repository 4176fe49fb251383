// Stand-in for the Input System's InputBinding: the path of the control an action reads.
namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string path;
        public string effectivePath => path;
    }
}
