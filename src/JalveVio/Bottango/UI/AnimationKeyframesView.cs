using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// The keyframes area of the animation view, which holds a combined keyframe view per track.
    /// </summary>
    public class AnimationKeyframesView : MonoBehaviour
    {
    }
}
