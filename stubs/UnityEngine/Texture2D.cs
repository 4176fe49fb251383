// Stand-in for the game engine's Texture2D: a texture created at a size (it holds no pixels here,
// since the stand-in draws nothing).
namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
