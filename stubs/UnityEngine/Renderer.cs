// Stand-in for the game engine's Renderer: draws its object with a material (here, draws nothing).
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material material { get; set; }
    }
}
