// Stand-in for the DOTween engine add-on's UI module (namespace DG.Tweening): the tweens of UI
// elements. SerialCommsManager.cs imports the namespace; the members come with their callers.
namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
    }
}
