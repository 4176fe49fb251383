// Stand-in for the game engine's CanvasGroup: an opacity applied to a UI object and its children.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
