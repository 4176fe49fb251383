// Stand-in for DOTween's TweenSettingsExtensions: the chained settings of a tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tweener
        {
            t.onComplete = action;
            return t;
        }
    }
}
