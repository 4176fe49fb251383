/*
 * Works out which animatables hide others within a hierarchy of drivers. One method finds the
 * outermost candidate that holds a given animatable among its sub-animatables, leaving out its
 * siblings. The other splits a list into animatables to keep and the siblings they hide, and list
 * order decides which sibling is kept.
 */
using BotTangoSerial;
using System;
using System.Collections.Generic;
using System.Linq;

public static class ObscuredAnimatableUtility
{
    /// <summary>
    /// Returns the first containing candidate that no other candidate contains in turn, found by
    /// recursion. Returns null when the animatable is null or when no candidate contains it.
    /// </summary>
    public static IAnimatable GetAnimatableThatObscuresAnimatable(IAnimatable animatable, List<IAnimatable> obscuringCandidates)
    {
        if (animatable == null)
            return null;

        List<IAnimatable> animatablesThatObsure = new List<IAnimatable>();

        List<IAnimatable> siblings = animatable.GetAnimatableDriver().GetAllSiblingAnimatables();

        foreach (IAnimatable obscuringCandidate in obscuringCandidates)
        {
            // Siblings are excluded, so only candidates outside the animatable's own sibling group
            // count.
            if (obscuringCandidate != null && !siblings.Contains(obscuringCandidate))
            {
                foreach (IAnimatable subAnimatable in obscuringCandidate.GetAnimatableDriver().GetAllSubAnimatables(true))
                {
                    if (subAnimatable == animatable)
                    {
                        animatablesThatObsure.Add(obscuringCandidate);
                    }
                }
            }
        }

        IAnimatable bestSuggestion = null;

        foreach (IAnimatable suggestion in animatablesThatObsure)
        {
            if (GetAnimatableThatObscuresAnimatable(suggestion, obscuringCandidates) == null)
            {
                bestSuggestion = suggestion;
                break;
            }
        }

        return bestSuggestion;
    }


    /// <summary>
    /// Item1 holds the kept animatables and Item2 their hidden siblings, and an earlier entry wins.
    /// For example, with siblings A then B, A is kept and B is hidden, and B is not then processed
    /// as keeping A. Animatables with no sibling in the list appear in neither list.
    /// </summary>
    public static Tuple<List<IAnimatable>, List<IAnimatable>> GetPreservedAnimatablesAndSiblingObscured(List<IAnimatable> animatables)
    {
        List<IAnimatable> preservedAnimatables = new List<IAnimatable>();
        List<IAnimatable> siblingObscuredAnimatables = new List<IAnimatable>();

        foreach (IAnimatable animatable in animatables)
        {
            if (animatable != null)
            {
                List<IAnimatable> siblings = animatable.GetAnimatableDriver().GetAllSiblingAnimatables();
                foreach (IAnimatable animatable2 in animatables)
                {
                    if (animatable2 != null && (animatable != animatable2))
                    {
                        if (siblings.Contains(animatable2) && !siblingObscuredAnimatables.Contains(animatable))
                        {
                            if (!preservedAnimatables.Contains(animatable))
                                preservedAnimatables.Add(animatable);
                            if (!siblingObscuredAnimatables.Contains(animatable2))
                                siblingObscuredAnimatables.Add(animatable2);
                        }
                    }
                }
            }
        }

        return new Tuple<List<IAnimatable>, List<IAnimatable>>(preservedAnimatables, siblingObscuredAnimatables);
    }
}
