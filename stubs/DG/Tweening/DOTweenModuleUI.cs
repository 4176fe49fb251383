// Stand-in for the DOTween engine add-on's UI module (namespace DG.Tweening): the tweens of UI
// elements, run on the stand-in's clock.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        /// <summary>
        /// Tweens the graphic's colour alpha to endValue over duration seconds.
        /// </summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float start = target.color.a;
            return new Tweener(duration, t =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, start + (endValue - start) * t);
            });
        }

        /// <summary>
        /// Tweens the rect's sizeDelta to endValue over duration seconds.
        /// </summary>
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 start = target.sizeDelta;
            return new Tweener(duration, t => target.sizeDelta = new Vector2(start.x + (endValue.x - start.x) * t, start.y + (endValue.y - start.y) * t));
        }
    }
}
