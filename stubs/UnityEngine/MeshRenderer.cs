// Stand-in for the game engine's MeshRenderer: draws the mesh of its object's MeshFilter.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
