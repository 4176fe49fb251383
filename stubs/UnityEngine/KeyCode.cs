// Stand-in for the game engine's KeyCode: the keys the project reads, with the engine's values.
namespace UnityEngine
{
    public enum KeyCode
    {
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightCommand = 309,
        LeftCommand = 310,
    }
}
