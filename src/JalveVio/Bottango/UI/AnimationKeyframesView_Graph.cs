using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// The graph view of the keyframes area: a graph row for each movement track that can be graphed, its
    /// keys and lines placed by value between graphPadding and the row's height less graphPadding.
    /// </summary>
    public class AnimationKeyframesView_Graph : AnimationKeyframesView
    {
        [SerializeField] private ConsolidatedGraphTrackKeyframesView graphRowTemplate;
        [SerializeField] private float graphPadding;

        private HashSet<ConsolidatedTrackKeyframesView> rowsWithHandlesToUpdate = new HashSet<ConsolidatedTrackKeyframesView>();

        /// <summary>
        /// Drags change values while the graph view is shown, and not once it is hidden.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredGraph());
        }

        private void OnDisable()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationViewEnteredDope());
            }
        }

        /// <summary>
        /// The movement (0..1) at a y position in a graph row, the reverse of how keys are placed.
        /// </summary>
        public float GetMovementFromYPositionInRect(float y)
        {
            return (y - graphPadding) / (rowHeight - 2f * graphPadding);
        }

        protected override ConsolidatedTrackKeyframesView TemplateForTrack(BotAnimationTrack track)
        {
            return track is MovementAnimationTrack && track.IsGraphable() ? graphRowTemplate : null;
        }

        protected override void RowCreated(ConsolidatedTrackKeyframesView row, BotAnimationTrack track)
        {
            ConsolidatedGraphTrackKeyframesView graphRow = row as ConsolidatedGraphTrackKeyframesView;
            graphRow.track = track;
            graphRow.UpdateYMinMax(new Vector2(graphPadding, rowHeight - graphPadding));
            // A press that misses the row's keys goes to its tangent handles, and from them to box selection.
            GraphTrackHandlesView handles = row.GetComponent<GraphTrackHandlesView>();
            handles.Configure(graphRow);
            handles.UpdateYMinMax(new Vector2(graphPadding, rowHeight - graphPadding));
            row.clickHandler.nextPassDownInteractionHandler = handles;
        }

        /// <summary>
        /// A row reads its selection whenever its keys or selection change; its handles follow at the
        /// next frame's end, once the row has its spacing.
        /// </summary>
        public override bool[] GetSelectedFramesAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView)
        {
            rowsWithHandlesToUpdate.Add(consolidatedView);
            return base.GetSelectedFramesAtFrameIndexes(consolidatedView);
        }

        /// <summary>
        /// The selected keys of each changed row show their tangent handles.
        /// </summary>
        private void LateUpdate()
        {
            foreach (ConsolidatedTrackKeyframesView row in rowsWithHandlesToUpdate.Where(rows.ContainsKey))
            {
                GraphTrackHandlesView handles = row.GetComponent<GraphTrackHandlesView>();
                handles.SetHandles(new HashSet<BotKeyframe>(rows[row].GetAllKeyframes().Where(StudioSelectionManager.Instance.KeyframeSelectionSet.itemIsSelected)));
                handles.UpdateAllHandles();
            }
            rowsWithHandlesToUpdate.Clear();
        }
    }
}
