using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// The keyframes area of the animation view: a combined keyframe row per track of the selected
    /// clip, made from the template for the track's kind when the clip or its tracks change, and
    /// the data each row reads (the keyframes and selection at each frame of its track).
    /// </summary>
    public class AnimationKeyframesView : MonoBehaviour, IConsolodatedTrackKeyframesViewDataProvider, IEventResponder
    {
        [SerializeField] protected ConsolidatedTrackKeyframesView rowTemplate;
        [SerializeField] protected ConsolidatedTrackKeyframesView onOffRowTemplate;
        [SerializeField] protected ConsolidatedTrackKeyframesView mediaRowTemplate;
        [SerializeField] protected ConsolidatedTrackKeyframesView colorRowTemplate;
        [SerializeField] protected Transform rowParent;
        [SerializeField] protected float rowHeight;
        /// <summary>
        /// The other view of the same tracks (the track area or the graph view), hidden when this
        /// one is shown.
        /// </summary>
        [SerializeField] protected AnimationKeyframesView otherView;

        protected Dictionary<ConsolidatedTrackKeyframesView, BotAnimationTrack> rows = new Dictionary<ConsolidatedTrackKeyframesView, BotAnimationTrack>();
        private BotAnimationClip shownClip;
        private List<BotAnimationTrack> shownTracks = new List<BotAnimationTrack>();

        private void Awake()
        {
            EventsManager.Instance.RegisterResponder(this, true);
        }

        protected virtual void OnEnable()
        {
            if (otherView != null)
            {
                otherView.gameObject.SetActive(false);
            }
            foreach (ConsolidatedTrackKeyframesView row in rows.Keys)
            {
                row.SetSelectionOnlyDirty();
            }
        }

        private void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        private void Update()
        {
            BotAnimationClip clip = AnimationManager.Instance.selectedAnimationClip;
            if (clip != shownClip || (clip != null && !clip.animationTracks.SequenceEqual(shownTracks)))
            {
                RebuildRows(clip);
            }
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            // Only the row that shows the track whose keys changed is redrawn; a dimensional
            // track's row (a colour light's) shows its channels' tracks.
            BotAnimationTrack changed = (baseEvent as UIEvent_AnimationKeyframesAddedToTrack)?.animationTrack
                ?? (baseEvent as UIEvent_AnimationKeyframesRemovedFromTrack)?.animationTrack
                ?? (baseEvent as UIEvent_AnimationKeyframesChanged)?.animationTrack;
            foreach (KeyValuePair<ConsolidatedTrackKeyframesView, BotAnimationTrack> row in rows)
            {
                if (row.Value == changed || row.Value == (changed as MovementAnimationTrack)?.parentDimensionalTrack)
                {
                    row.Key.SetDirty();
                }
            }
        }

        private void RebuildRows(BotAnimationClip clip)
        {
            foreach (ConsolidatedTrackKeyframesView row in rows.Keys)
            {
                row.Dispose();
                Destroy(row.gameObject);
            }
            rows.Clear();
            shownClip = clip;
            shownTracks = clip == null ? new List<BotAnimationTrack>() : clip.animationTracks.ToList();
            foreach (BotAnimationTrack track in shownTracks)
            {
                ConsolidatedTrackKeyframesView template = TemplateForTrack(track);
                if (template == null)
                {
                    continue;
                }
                ConsolidatedTrackKeyframesView row = Instantiate(template, rowParent);
                row.gameObject.SetActive(true);
                row.SetYPos(-rows.Count * rowHeight);
                rows[row] = track;
                row.SetDataProvider(this);
                RowCreated(row, track);
            }
        }

        protected virtual ConsolidatedTrackKeyframesView TemplateForTrack(BotAnimationTrack track)
        {
            if (track is OnOffAnimationTrack)
                return onOffRowTemplate;
            if (track is MediaAnimationTrack)
                return mediaRowTemplate;
            if (track.animatable is ColorLight)
                return colorRowTemplate;
            return rowTemplate;
        }

        protected virtual void RowCreated(ConsolidatedTrackKeyframesView row, BotAnimationTrack track)
        {
        }

        #region IConsolodatedTrackKeyframesViewDataProvider

        public int GetFrameDurration()
        {
            return shownClip.durationInFrames;
        }

        /// <summary>
        /// One slot a frame, the clip's last frame included; a frame where several of the track's
        /// dimensions have a key shows the first.
        /// </summary>
        public IFrameContainer[] GetFrameContainersAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView)
        {
            IFrameContainer[] frames = new IFrameContainer[shownClip.durationInFrames + 1];
            foreach (BotKeyframe keyframe in rows[consolidatedView].GetAllKeyframes().Where(k => k.Frame < frames.Length))
            {
                frames[keyframe.Frame] ??= keyframe;
            }
            return frames;
        }

        public virtual bool[] GetSelectedFramesAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView)
        {
            bool[] selected = new bool[shownClip.durationInFrames + 1];
            IReadOnlyList<ISelectable> selection = StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection;
            foreach (BotKeyframe keyframe in rows[consolidatedView].GetAllKeyframes().Where(k => k.Frame < selected.Length && selection.Contains(k)))
            {
                selected[keyframe.Frame] = true;
            }
            return selected;
        }

        /// <summary>
        /// A press on a keyframe makes the keys at its frame in its row (all of a colour key's
        /// channels) the selection; on a selected one it keeps the selection, so that a drag from
        /// it moves all the selected keys.
        /// </summary>
        public void HandleTrackClickPointerDown(IFrameContainer selected)
        {
            if (StudioSelectionManager.Instance.KeyframeSelectionSet.itemIsSelected(selected as ISelectable))
            {
                return;
            }
            IReadOnlyList<ISelectable> previous = StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection;
            ConsolidatedTrackKeyframesView pressedRow = rows.Keys.First(r => rows[r].GetAllKeyframes().Contains(selected as BotKeyframe));
            StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(GetSelectablesForFrame(pressedRow, selected.Frame));
            RedrawSelectionChange(previous);
        }

        /// <summary>
        /// Redraws the rows, in every shown keyframes view, whose keys joined or left the selection;
        /// a hidden view redraws its rows' selection when it is shown.
        /// </summary>
        public static void RedrawSelectionChange(IReadOnlyList<ISelectable> previous)
        {
            IReadOnlyList<ISelectable> current = StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection;
            foreach (AnimationKeyframesView view in FindObjectsOfType<AnimationKeyframesView>())
            {
                foreach (KeyValuePair<ConsolidatedTrackKeyframesView, BotAnimationTrack> row in view.rows)
                {
                    if (row.Value.GetAllKeyframes().Any(k => previous.Contains(k) != current.Contains(k)))
                    {
                        row.Key.SetSelectionOnlyDirty();
                    }
                }
            }
        }

        public List<ISelectable> GetSelectablesForFrame(ConsolidatedTrackKeyframesView consolidatedView, int frame)
        {
            return rows[consolidatedView].GetAllKeyframes().Where(k => k.Frame == frame).Cast<ISelectable>().ToList();
        }

        public List<BotAnimationTrack> GetAnimationTracksForFrameContainer(IFrameContainer frameContainer)
        {
            return new List<BotAnimationTrack> { (frameContainer as BotKeyframe).animationTrack };
        }

        #endregion
    }
}
