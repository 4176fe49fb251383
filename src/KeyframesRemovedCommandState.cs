/*
 * Records keyframes taken off tracks, plus the neighbour edit states the removal caused, as one
 * undoable step. Apply removes each track's list with the stored strictness and then applies the
 * neighbours' edits; Revert adds the lists back and then reverts those edits. The track map and
 * the strictness flag are public fields, and ContainsKeyframe lets a caller ask whether a keyframe
 * is part of this removal.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Keyframes taken off tracks, with the neighbours the removal changed. With
/// strictReferenceEquality only keyframes still in their own slots are taken off.
/// </summary>
public class KeyframesRemovedCommandState : ICommandState
{
    public Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes;
    public bool strictReferenceEquality;
    private List<KeyframeInsertionNeighbor> neighbors;

    public KeyframesRemovedCommandState(Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToKeyframes, List<KeyframeInsertionNeighbor> neighbors, bool strictReferenceEquality)
    {
        this.tracksToKeyframes = tracksToKeyframes;
        this.neighbors = neighbors;
        this.strictReferenceEquality = strictReferenceEquality;
    }

    public void Apply()
    {
        foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> trackKeyframes in tracksToKeyframes)
        {
            // The flag fixed at construction decides matching only on removal; Revert's
            // AddKeyframes takes no such flag.
            trackKeyframes.Key.RemoveKeyframes(trackKeyframes.Value, strictReferenceEquality);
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
            trackKeyframes.Key.AddKeyframes(trackKeyframes.Value);
        }
        foreach (KeyframeInsertionNeighbor neighbor in neighbors)
        {
            neighbor.editedCommandState.Revert();
        }
    }

    /// <summary>
    /// Scans every track's list with List.Contains and stops at the first hit; an empty map gives
    /// false.
    /// </summary>
    public bool ContainsKeyframe(BotKeyframe keyframe)
    {
        foreach (List<BotKeyframe> keyframes in tracksToKeyframes.Values)
        {
            if (keyframes.Contains(keyframe))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Equivalent only when no track holds any keyframe; neighbours are ignored.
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
        return "Remove Keyframes";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
