using JalveVio.Bottango.Articulation;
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
        }
    }
}
