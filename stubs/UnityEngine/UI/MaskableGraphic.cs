// Stand-in for the game engine's UI.MaskableGraphic: a Graphic that masks can clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
