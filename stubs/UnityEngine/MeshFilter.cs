// Stand-in for the game engine's MeshFilter: holds the mesh its object's MeshRenderer draws.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
