// Stand-in for the game engine's UI.RawImage: a graphic that shows a texture over its rect.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
