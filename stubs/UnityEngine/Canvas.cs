// Stand-in for the game engine's Canvas: the root of a UI drawn in the scene (it draws nothing).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}
