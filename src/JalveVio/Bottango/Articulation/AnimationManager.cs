using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Holds the animation clip being edited and the frame selected on it.
    /// </summary>
    public class AnimationManager : MonoBehaviour
    {
        #region SingeltonPatter
        private static AnimationManager _instance;
        public static AnimationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<AnimationManager>();
                }
                return _instance;
            }
        }
        #endregion

        public BotAnimationClip selectedAnimationClip { get; private set; }
        public int SelectedFrame { get; private set; }

        /// <summary>
        /// Selects the clip at the given playtime, or at its start. Playing or recording it on
        /// selection comes with the player.
        /// </summary>
        public void SelectAnimationClip(BotAnimationClip clip, float? playtime = null)
        {
            selectedAnimationClip = clip;
            SelectedFrame = AnimationTimeUtils.PlaytimeToFrame(playtime.GetValueOrDefault());
        }
    }
}
