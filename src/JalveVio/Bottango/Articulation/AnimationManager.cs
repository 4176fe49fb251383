using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Holds the animation clip being edited and the player that plays, scrubs and records it.
    /// </summary>
    public class AnimationManager : MonoBehaviour, IEventResponder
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

        public List<BotAnimationClip> animationClips = new List<BotAnimationClip>();
        public BotAnimationClip selectedAnimationClip { get; private set; }
        public AnimationPlayer animationPlayer = new AnimationPlayer();

        public int SelectedFrame
        {
            get
            {
                return animationPlayer.selectedFrame;
            }
        }

        void Start()
        {
            animationPlayer.Init();
            EventsManager.Instance.RegisterResponder(this, true);
        }

        void LateUpdate()
        {
            animationPlayer.LateUpdate();
        }

        void OnDestroy()
        {
            animationPlayer.Clear();
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        /// <summary>
        /// A jog in the animate view sets the keyframe at the selected frame of the jogged
        /// dimensional sub-track, where there is one, to the jogged value.
        /// </summary>
        public void HandleEvent(BaseEvent baseEvent)
        {
            if (!(baseEvent is UIEvent_KeyframeEligableJogBegan jogEvent) || selectedAnimationClip == null)
            {
                return;
            }
            foreach (IAnimatableDriverTarget target in jogEvent.targets)
            {
                DimensionalMovementDriverTarget dimensionalTarget = target as DimensionalMovementDriverTarget;
                DimensionalAnimationTrack track = selectedAnimationClip.GetAnimationTrackForAnimatable(dimensionalTarget.GetAnimatableDriver().GetAnimatable()) as DimensionalAnimationTrack;
                MovementKeyframe keyframe = track?.internalTracks[jogEvent.index].GetKeyframeFromFrame(SelectedFrame) as MovementKeyframe;
                if (keyframe != null)
                {
                    keyframe.Movement = dimensionalTarget.targetMovements[jogEvent.index].targetMovement;
                    EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(keyframe.animationTrack, new List<BotKeyframe> { keyframe }, false));
                }
            }
        }

        /// <summary>
        /// Selects the clip (pausing what plays) and jogs to the given playtime, or to its start;
        /// play or record starts once the jog is done when asked.
        /// </summary>
        public void SelectAnimationClip(BotAnimationClip clip, float? playtime = null, bool play = false, bool record = false)
        {
            selectedAnimationClip = clip;
            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipSelected());
            // Set as a click on the timeline sets it (a drag that ends at once); only an
            // API-called set starts play or record after its jog.
            UIEvent_AttemptSetPlaytime setPlaytime = new UIEvent_AttemptSetPlaytime(playtime.GetValueOrDefault(), true);
            setPlaytime.playOnComplete = play;
            setPlaytime.recordOnComplete = record;
            setPlaytime.isAPICalled = play || record;
            EventsManager.Instance.SendEvent(setPlaytime);
            EventsManager.Instance.SendEvent(new UIEvent_ScrubDragEnded());
        }
    }
}
