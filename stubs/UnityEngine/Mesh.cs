// Stand-in for the game engine's Mesh: vertices and the triangles (three vertex indices each)
// between them.
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
    }
}
