/*
 * Records keyframes inserted into tracks, plus the edit states of the neighbouring keyframes those
 * inserts changed, as one undoable step. Apply adds each track's list and then applies every
 * neighbour's edit. Revert removes the same lists and then reverts those edits, so in both
 * directions the tracks change before the neighbours are set.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Keyframes put on tracks, with the neighbours the inserts changed. Reverting takes off only the
/// keyframes still in their own slots, then restores the neighbours.
/// </summary>
public class KeyframesAddedCommandState : ICommandState
{
    private Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes;
    private List<KeyframeInsertionNeighbor> neighbors;

    public KeyframesAddedCommandState(Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes, List<KeyframeInsertionNeighbor> neighbors)
    {
        this.tracksToKeyframes = tracksToKeyframes;
        this.neighbors = neighbors;
    }

    public void Apply()
    {
        foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> trackKeyframes in tracksToKeyframes)
        {
            trackKeyframes.Key.AddKeyframes(trackKeyframes.Value);
        }
        foreach (KeyframeInsertionNeighbor neighbor in neighbors)
        {
            neighbor.editedCommandState.Apply();
        }
    }

    public void Revert()
    {
        foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> trackKeyframes in tracksToKeyframes)
        {
            // Passing true asks RemoveKeyframes for the strict reference matching that
            // KeyframesRemovedCommandState makes optional.
            trackKeyframes.Key.RemoveKeyframes(trackKeyframes.Value, true);
        }
        foreach (KeyframeInsertionNeighbor neighbor in neighbors)
        {
            neighbor.editedCommandState.Revert();
        }
    }

    /// <summary>
    /// True only when every track's list is empty, and also for an empty dictionary; neighbour
    /// edits are not looked at. For {trackA: [], trackB: [k1]} the loop reaches trackB and returns
    /// false.
    /// </summary>
    public bool IsEquivilent()
    {
        foreach (List<BotKeyframe> keyframes in tracksToKeyframes.Values)
        {
            if (keyframes.Count > 0)
            {
                return false;
            }
        }
        return true;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public string GetName()
    {
        return "Add Keyframes";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
