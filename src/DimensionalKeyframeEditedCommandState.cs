/*
 * Bundles one keyframe edit state per given keyframe, so that undo, redo and recapture act on all
 * of them together.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// An edit of keyframes of a dimensional track's internal tracks, undone and redone together.
/// </summary>
public class DimensionalKeyframeEditedCommandState : ICommandState
{
    private List<MovementKeyframeEditedCommandState> states;

    public DimensionalKeyframeEditedCommandState(List<MovementKeyframe> k)
    {
        states = k.ConvertAll(keyframe => new MovementKeyframeEditedCommandState(keyframe));
    }

    public void Recapture()
    {
        states.ForEach(s => s.Recapture());
    }

    public void Apply()
    {
        // Apply and Revert both run over the inner states in list order.
        states.ForEach(s => s.Apply());
    }

    public void Revert()
    {
        states.ForEach(s => s.Revert());
    }

    public bool IsEquivilent()
    {
        // This is equivalent only when every inner state is; an empty list counts as equivalent,
        // since TrueForAll returns true on empty.
        return states.TrueForAll(s => s.IsEquivilent());
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Animate;
    }

    public string GetName()
    {
        return "Edit Dimensional Keyframe";
    }

    public bool EffectsSaveState()
    {
        return true;
    }
}
