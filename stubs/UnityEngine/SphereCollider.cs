// Stand-in for the game engine's SphereCollider: a sphere of a radius around a centre in its
// object's local space.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }
}
