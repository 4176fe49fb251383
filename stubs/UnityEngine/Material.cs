// Stand-in for the game engine's Material: the surface a renderer draws with.
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
