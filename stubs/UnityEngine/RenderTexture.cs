// Stand-in for the game engine's RenderTexture: a texture that a camera or a video player draws
// into, of a width and height in pixels and a depth buffer of depth bits (it holds no pixels here).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }
}
