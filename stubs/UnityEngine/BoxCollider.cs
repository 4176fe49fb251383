// Stand-in for the game engine's BoxCollider: a box of a size around a centre in its object's
// local space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
}
