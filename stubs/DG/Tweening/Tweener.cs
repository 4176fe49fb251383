// Stand-in for DOTween's Tweener: a tween that, from the frame after it is made, moves its value
// each frame by the time passed on the stand-in's clock, reaches the end value when its duration
// is over, and then calls its OnComplete callback.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public class Tweener
    {
        private readonly float duration;
        private readonly Action<float> apply;
        private readonly float startTime = Time.time;
        internal TweenCallback onComplete;

        internal Tweener(float duration, Action<float> apply)
        {
            this.duration = duration;
            this.apply = apply;
            EngineLoop.EndOfFrame += Update;
        }

        private void Update()
        {
            float t = duration <= 0f ? 1f : Mathf.Min(1f, (Time.time - startTime) / duration);
            apply(t);
            if (t >= 1f)
            {
                EngineLoop.EndOfFrame -= Update;
                onComplete?.Invoke();
            }
        }
    }
}
