/*
 * Turns a list of requested driver targets into movement curves and hands them to the
 * MovementManager as one sequence. SendJog drops null targets, returns early when locked, and
 * calls onComplete(true) itself when there is nothing to move. GetJogCurves first queues
 * sub-targets for sub-animatables whose actual state differs from what their parent's current
 * target implies. It then builds one curve per target, from the driver's current target or a
 * starting override to the requested target, and expands each curve into the driver's related
 * curves. SendJog replaces the JogParams target list with the filtered one.
 */
using BotTangoSerial;
using System;
using System.Collections.Generic;

/// <summary>
/// Jogger:
/// This class provides a static interface to jog to specific targets with timing and interrupt options.
/// </summary>

public static class Jogger
{
    /// <summary>
    /// Options for one jog. By default the move is curved and timed, skips targets already reached,
    /// and uses ReplaceSequenceAndIgnoreExistingCurves, because mergeType is left at its enum
    /// default.
    /// </summary>
    public class JogParams
    {
        public List<IAnimatableDriverTarget> targets;
        /// <summary>
        /// When true every duration is zero, so overrides and suggested speeds are not read and no
        /// control-point offsets are set.
        /// </summary>
        public bool instant = false;
        /// <summary>
        /// When false, a target that is already equivalent to its start target gets no curve at
        /// all.
        /// </summary>
        public bool forceIfAlreadyAtTarget = false;
        public bool curved = true;

        /*** START OVERRIDES AND RESTRICTIONS ***/
        public List<IAnimatableDriverTarget> startingOverrideTargets = new List<IAnimatableDriverTarget>();
        /// <summary>
        /// Seconds per target, keyed by the target instance, used instead of the driver's suggested
        /// speed; ignored when instant is set.
        /// </summary>
        public Dictionary<IAnimatableDriverTarget, float> targetDurationOverrides = new Dictionary<IAnimatableDriverTarget, float>();
        /// <summary>
        /// Targets listed here are not expanded into sub-targets, and they pass false as the expand
        /// flag when their curves are gathered.
        /// </summary>
        public List<IAnimatableDriverTarget> animatablesToIgnoreSubanimatablesAndSiblings = new List<IAnimatableDriverTarget>();
        /*** END OVERRIDES AND RESTRICTIONS ***/
        public Action<bool> onComplete = null;
        /// <summary>
        /// Receives the sequence's elapsed time in milliseconds on each update.
        /// </summary>
        public Action<long> onUpdate = null;
        /// <summary>
        /// Added to both ends of every curve's time axis, which delays the move without changing
        /// its length.
        /// </summary>
        public float startTimeOffsetInSeconds = 0f;
        public MovementManager.MergeType mergeType;

        public JogParams(List<IAnimatableDriverTarget> targets)
        {
            this.targets = targets;
        }

        public JogParams()
        {

        }

    }

    /// <summary>
    /// While true, SendJog returns at once, without moving and without calling onComplete.
    /// </summary>
    public static bool locked = false;

    /// <summary>
    /// The main function used to jog an animatable or set of animatables (via the `targets`) to a specific target.
    /// It uses movement curves to create a smooth transition.
    /// </summary>
    /// <param name="targets"></param>
    public static void SendJog(List<IAnimatableDriverTarget> targets)
    {
        SendJog(new JogParams(targets));
    }

    public static void SendJog(JogParams jogParams)
    {
        if (locked)
        {
            return;
        }

        // Non-null targets are copied into a new list that replaces the list on jogParams, so the
        // caller's list object is left unchanged.
        List<IAnimatableDriverTarget> cleanTargets = new List<IAnimatableDriverTarget>();
        foreach (IAnimatableDriverTarget target in jogParams.targets)
        {
            if (target != null)
                cleanTargets.Add(target);
        }
        jogParams.targets = cleanTargets;

        // With nothing to move the callback still fires with true, so callers waiting on
        // completion are released.
        if (jogParams.targets.Count == 0)
        {
            if (jogParams.onComplete != null)
                jogParams.onComplete(true);
            return;
        }

        List<IMovementCurve> curves = GetJogCurves(jogParams);
        // An empty result means every target was already reached or was a media target. This is
        // reported as success, and Move is not called, so any running sequence is left alone.
        if (curves.Count > 0)
            MovementManager.Instance.Move(new MovementManager.MovementSequence(curves, jogParams.onComplete, jogParams.onUpdate, 0L), jogParams.mergeType);
        else
        {
            if (jogParams.onComplete != null)
                jogParams.onComplete(true);
        }
    }

    public static List<IMovementCurve> GetJogCurves(JogParams jogParams)
    {
        List<IMovementCurve> curves = new List<IMovementCurve>();

        // Starts as a copy of the requested targets and grows with the sub-targets found below.
        // The loop walks the original list, so added sub-targets are not expanded again.
        List<IAnimatableDriverTarget> preTargets = new List<IAnimatableDriverTarget>();
        preTargets.AddRange(jogParams.targets);
        // Animatables that got their own target in this pass. Curves that other targets' expansion
        // produces for them are dropped further down, so they are not driven twice.
        List<IAnimatable> animatablesWithExistingTargets = new List<IAnimatable>();

        foreach (IAnimatableDriverTarget preTarget in jogParams.targets)
        {
            if (jogParams.animatablesToIgnoreSubanimatablesAndSiblings.Contains(preTarget))
                continue;

            // Sub-targets implied by the driver's current target. A sub-animatable whose actual
            // current target differs from these has been moved on its own.
            List<IAnimatableDriverTarget> currentSubTargets = preTarget.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(preTarget.GetAnimatableDriver().GetCurrentTarget(), true);
            // Sub-targets implied by the requested target. The one for the same animatable is
            // queued, so that sub-animatable is jogged too.
            List<IAnimatableDriverTarget> preSubTargets = preTarget.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(preTarget, true);
            foreach (IAnimatableDriverTarget currentSubTarget in currentSubTargets)
            {
                if (currentSubTarget != null && currentSubTarget.GetAnimatableDriver().GetCurrentTarget() != null && !currentSubTarget.IsEquivilent(currentSubTarget.GetAnimatableDriver().GetCurrentTarget()))
                {
                    foreach (IAnimatableDriverTarget preSubTarget in preSubTargets)
                    {
                        if (preSubTarget.GetAnimatableDriver().GetAnimatable() == currentSubTarget.GetAnimatableDriver().GetAnimatable())
                        {
                            preTargets.Add(preSubTarget);
                            animatablesWithExistingTargets.Add(preSubTarget.GetAnimatableDriver().GetAnimatable());
                            break;
                        }
                    }
                }
            }
        }

        foreach (IAnimatableDriverTarget target in preTargets)
        {
            IMovementCurve jogCurve = null;

            // Triggers and on/off effectors get zero-length curves. Media targets fall through
            // with no curve and are skipped.
            if (target is TriggerDriverTarget)
            {
                jogCurve = new TriggerEffectorMovementCurve(target.GetAnimatableDriver(), 0f);
            }
            else if (!(target is MediaDriverTarget))
            {
                IAnimatableDriverTarget startTarget = target.GetAnimatableDriver().GetCurrentTarget();

                //Handling Pass overrides
                foreach (IAnimatableDriverTarget overrideTarget in jogParams.startingOverrideTargets)
                {
                    if (overrideTarget.GetAnimatableDriver().GetAnimatable() == target.GetAnimatableDriver().GetAnimatable())
                    {
                        startTarget = overrideTarget;
                    }
                }

                // Uses the start target's own IsEquivilent, so a start target of another type
                // never counts as already reached.
                if (!jogParams.forceIfAlreadyAtTarget && startTarget.IsEquivilent(target))
                    continue;

                float durration = 0f;
                if (!jogParams.instant)
                {
                    if (jogParams.targetDurationOverrides.ContainsKey(target))
                    {
                        durration = jogParams.targetDurationOverrides[target];
                    }
                    else
                    {
                        float? suggestedDuration = target.GetAnimatableDriver().GetJogSpeedOfMoveInSeconds(startTarget, target);

                        if (suggestedDuration != null)
                            durration = ((float)suggestedDuration) * 2;
                    }
                }


                if (target is MovementDriverTarget)
                {
                    // The X axis is time in seconds and the Y axis is the movement value. The
                    // start value is read through a cast, so the start target must also be a
                    // MovementDriverTarget.
                    Point startPoint = new Point(0f + jogParams.startTimeOffsetInSeconds, (startTarget as MovementDriverTarget).targetMovement);
                    Point endPoint = new Point(durration + jogParams.startTimeOffsetInSeconds, (target as MovementDriverTarget).targetMovement);
                    Point startControlPoint = new Point(0f, 0f);
                    Point endControlPoint = new Point(0f, 0f);
                    if (jogParams.curved)
                    {
                        float xDiff = endPoint.X - startPoint.X;
                        // Control points are set only for a positive span. For example, a 2 s move
                        // gives (1, 0) and (-1, 0), while an instant move keeps both at (0, 0).
                        if (xDiff > 0f)
                        {
                            startControlPoint = new Point(xDiff * 0.5f, 0f);
                            endControlPoint = new Point(xDiff * -0.5f, 0f);
                        }
                    }
                    BezierCurve curve = new BezierCurve(startPoint, startControlPoint, endPoint, endControlPoint);

                    jogCurve = new CurvedDriverMovementCurve(target.GetAnimatableDriver(), curve);
                }
                else if (target is DimensionalMovementDriverTarget)
                {
                    List<BezierCurve> bezierCurves = new List<BezierCurve>();
                    // Builds one Bezier per dimension, as in the single-value case. Start and
                    // target are read at the same index, so the start needs at least as many
                    // dimensions as the target.
                    for (int i = 0; i < (target as DimensionalMovementDriverTarget).targetMovements.Count; i++)
                    {
                        Point startPoint = new Point(0f + jogParams.startTimeOffsetInSeconds, (startTarget as DimensionalMovementDriverTarget).targetMovements[i].targetMovement);
                        Point endPoint = new Point(durration + jogParams.startTimeOffsetInSeconds, (target as DimensionalMovementDriverTarget).targetMovements[i].targetMovement);
                        Point startControlPoint = new Point(0f, 0f);
                        Point endControlPoint = new Point(0f, 0f);
                        if (jogParams.curved)
                        {
                            float xDiff = endPoint.X - startPoint.X;
                            if (xDiff > 0f)
                            {
                                startControlPoint = new Point(xDiff * 0.5f, 0f);
                                endControlPoint = new Point(xDiff * -0.5f, 0f);
                            }
                        }
                        BezierCurve curve = new BezierCurve(startPoint, startControlPoint, endPoint, endControlPoint);
                        bezierCurves.Add(curve);
                    }

                    jogCurve = new DimensionalCurvedDriverMovementCurve(target.GetAnimatableDriver(), bezierCurves);
                }
                else if (target is OnOffDriverTarget)
                {
                    jogCurve = new OnOffEffectorMovementCurve(target.GetAnimatableDriver(), (target as OnOffDriverTarget).on, 0f);
                }
            }

            if (jogCurve != null)
            {
                // The driver expands the jog curve into curves for related animatables; the second
                // argument is false for targets in the ignore list.
                foreach (IMovementCurve curve in target.GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(jogCurve, !jogParams.animatablesToIgnoreSubanimatablesAndSiblings.Contains(target)))
                {
                    // A curve is kept if it is for the target's own animatable, or for an
                    // animatable that got no target of its own in the sub-target pass. For
                    // example, a parent jog's curve for a child that was queued above is dropped,
                    // and the child's own curve is kept.
                    if (curve.GetAnimatableDriver().GetAnimatable() == target.GetAnimatableDriver().GetAnimatable() || !animatablesWithExistingTargets.Contains(curve.GetAnimatableDriver().GetAnimatable()))
                        curves.Add(curve);
                }
            }
        }

        return curves;
    }
}
