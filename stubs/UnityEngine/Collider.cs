// Stand-in for the game engine's Collider: a shape on an object that the physics' ray casts hit
// while it is enabled.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
}
