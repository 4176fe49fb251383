/*
 * Converts between playtime in seconds and frame numbers at the selected clip's FPS, mapping
 * non-positive playtimes to frame 0 and rounding to the nearest frame.
 */
using System;
using UnityEngine;
using JalveVio.Bottango.Articulation;

public static class AnimationTimeUtils
{
    public static int PlaytimeToFrame(float playtime)
    {
        if (playtime <= 0)
        {
            return 0;
        }
        return Mathf.RoundToInt(AnimationManager.Instance.selectedAnimationClip.FPS * playtime);
    }

    public static long FrameToMS(int frame)
    {
        // Rounded to the nearest millisecond: frame 2 at 30 fps gives 66.67, so 67.
        return Convert.ToInt64((frame / (float)AnimationManager.Instance.selectedAnimationClip.FPS) * 1000f);
    }

}
