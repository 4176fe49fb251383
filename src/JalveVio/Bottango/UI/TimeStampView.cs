using JalveVio.Bottango.Articulation;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// The timeline's time axis: its rect spans the selected clip at the current zoom, so frames
    /// and playtimes map to x positions in it (0 at the clip's start, the rect's width at its end).
    /// </summary>
    public class TimeStampView : MonoBehaviour
    {
        private float Width => (transform as RectTransform).rect.width;

        public float GetRectTransformPositionFromFrame(int frame)
        {
            return Width * frame / AnimationManager.Instance.selectedAnimationClip.durationInFrames;
        }

        /// <summary>
        /// A playtime outside the clip is kept at the clip's start or end unless allowOutsideClip
        /// (a duration turned into a distance, or a bar that may run past the end).
        /// </summary>
        public float GetRectTransformPositionFromPlaytime(float playtime, bool allowOutsideClip)
        {
            float x = Width * playtime / AnimationManager.Instance.selectedAnimationClip.DurationInSeconds;
            return allowOutsideClip ? x : Mathf.Clamp(x, 0f, Width);
        }

        /// <summary>
        /// The nearest frame to an x position in the rect.
        /// </summary>
        public int GetFrameFromRectTransformPosition(float x)
        {
            return Mathf.RoundToInt(x / Width * AnimationManager.Instance.selectedAnimationClip.durationInFrames);
        }

        public float GetPlaytimeFromRectTransformPosition(float x)
        {
            return x / Width * AnimationManager.Instance.selectedAnimationClip.DurationInSeconds;
        }
    }
}
