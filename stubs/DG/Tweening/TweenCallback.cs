// Stand-in for DOTween's TweenCallback: what a tween calls when it completes.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
