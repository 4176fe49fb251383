// Stand-in for the PrimitivesPro add-on's NormalsType: how a primitive's normals are made. The
// stand-in's meshes carry no normals.
namespace PrimitivesPro.Primitives
{
    public enum NormalsType
    {
        Vertex,
        Face
    }
}
