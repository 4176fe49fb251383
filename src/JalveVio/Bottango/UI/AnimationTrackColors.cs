using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// The colours tracks are drawn in: each track of a clip takes the next set in the list, in
    /// turn.
    /// </summary>
    public class AnimationTrackColors : MonoBehaviour
    {
        [Serializable]
        public class TrackColors
        {
            public Color primary;
        }

        [SerializeField] private List<TrackColors> trackColors;

        public TrackColors GetTrackColorsForTrack(BotAnimationTrack track)
        {
            int index = Mathf.Max(0, track.parentClip.animationTracks.IndexOf(track));
            return trackColors[index % trackColors.Count];
        }
    }
}
