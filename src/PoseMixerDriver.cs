using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using BotTangoSerial;

/// <summary>
/// Drives a pose mixer. Its target holds a weight (0..1) for each pose; an animatable in the poses
/// gets the blend of the poses' targets for it by their weights, with its home target taking the
/// weight the poses leave below 1.
/// </summary>
public class PoseMixerDriver : IAnimatableDriver
{
    private PoseMixer poseMixer;
    private DimensionalMovementDriverTarget lastExpressedTarget;

    public PoseMixerDriver(PoseMixer poseMixer)
    {
        this.poseMixer = poseMixer;
    }

    public IAnimatable GetAnimatable()
    {
        return poseMixer;
    }

    public void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        lastExpressedTarget = driverTarget as DimensionalMovementDriverTarget;
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        return (lastExpressedTarget ?? GetHomeTarget()).Clone();
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        return GetMinimumTarget();
    }

    public IAnimatableDriverTarget GetMinimumTarget()
    {
        return WeightsTarget(0);
    }

    public IAnimatableDriverTarget GetMaximumTarget()
    {
        return WeightsTarget(1);
    }

    private DimensionalMovementDriverTarget WeightsTarget(float weight)
    {
        return new DimensionalMovementDriverTarget(this, poseMixer.targetPoses.Select(p => new MovementDriverTarget(this, weight)).ToList());
    }

    /// <summary>
    /// The slowest of the moves the animatables in the poses make.
    /// </summary>
    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return SlowestSubMove(startTarget, endTarget, (driver, start, end) => driver.GetMaximumSpeedOfMoveInSeconds(start, end));
    }

    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return SlowestSubMove(startTarget, endTarget, (driver, start, end) => driver.GetJogSpeedOfMoveInSeconds(start, end));
    }

    private float? SlowestSubMove(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget, System.Func<IAnimatableDriver, IAnimatableDriverTarget, IAnimatableDriverTarget, float?> moveTime)
    {
        List<IAnimatableDriverTarget> starts = GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(startTarget, true);
        List<IAnimatableDriverTarget> ends = GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(endTarget, true);
        float? slowest = null;
        foreach (IAnimatableDriverTarget end in ends)
        {
            IAnimatableDriverTarget start = starts.FirstOrDefault(s => s.GetAnimatableDriver() == end.GetAnimatableDriver());
            float? time = start == null ? null : moveTime(end.GetAnimatableDriver(), start, end);
            if (time != null && (slowest == null || time > slowest))
            {
                slowest = time;
            }
        }
        return slowest;
    }

    /// <summary>
    /// The mixer's own curve, which moves no hardware, and, unless left out, the curves of the
    /// animatables in its poses sampled along it. The sampler makes none of an on/off or trigger
    /// part for an instant curve (it gives null): the parts then jog at once to the blend it ends
    /// at.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        List<IMovementCurve> result = new List<IMovementCurve> { movementCurve };
        if (includeSiblingsAndSubanimatables)
        {
            result.AddRange(new SubAnimatableCurveSampler(this, movementCurve).GetSampledCurvesForMovementCurve()
                ?? Jogger.GetJogCurves(new Jogger.JogParams(GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(movementCurve.GetDriverTargetForPlaybackTimeInMS(movementCurve.GetStartTimeInMS()), false)) { instant = true }));
        }
        return result;
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }

    /// <summary>
    /// Every animatable that a pose has a target for, with their siblings when asked.
    /// </summary>
    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings)
    {
        List<IAnimatable> animatables = poseMixer.targetPoses.SelectMany(p => p.targets).Select(t => t.GetAnimatableDriver().GetAnimatable()).Distinct().ToList();
        if (includeSiblings)
        {
            animatables = animatables.Concat(animatables.SelectMany(a => a.GetAnimatableDriver().GetAllSiblingAnimatables())).Distinct().ToList();
        }
        return animatables;
    }

    /// <summary>
    /// An animatable that the blend gives no target (a trigger not fired by every pose weighing on
    /// it) is left out.
    /// </summary>
    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        List<MovementDriverTarget> weights = (thisAnimatableDriverTarget as DimensionalMovementDriverTarget).targetMovements;
        List<IAnimatableDriverTarget> result = new List<IAnimatableDriverTarget>();
        foreach (IAnimatable animatable in GetAllSubAnimatables(includeSiblings))
        {
            IAnimatableDriver driver = animatable.GetAnimatableDriver();
            Dictionary<IAnimatableDriverTarget, float> blend = new Dictionary<IAnimatableDriverTarget, float>();
            float totalWeight = 0;
            bool heldByEveryWeighingPose = true;
            for (int i = 0; i < poseMixer.targetPoses.Count; i++)
            {
                IAnimatableDriverTarget poseTarget = poseMixer.targetPoses[i].targets.FirstOrDefault(t => t.GetAnimatableDriver() == driver);
                if (poseTarget != null && weights[i].targetMovement > 0)
                {
                    blend.Add(poseTarget, weights[i].targetMovement);
                    totalWeight += weights[i].targetMovement;
                }
                heldByEveryWeighingPose &= poseTarget != null || weights[i].targetMovement <= 0;
            }
            IAnimatableDriverTarget home = driver.GetHomeTarget();
            // At the 4 decimals that curves keep, so weights shared out along a curve still sum to 1.
            if (System.Math.Round(totalWeight, 4) < 1 && home != null)
            {
                blend.Add(home, 1 - totalWeight);
            }
            IAnimatableDriverTarget blended = DriverTargetBlender.Blend(blend);
            // As in DriverTargetBlender, a trigger fires only when every entry weighing on it holds it.
            if (blended != null && (heldByEveryWeighingPose || !(blended is TriggerDriverTarget)))
            {
                result.Add(blended);
            }
        }
        return result;
    }

    /// <summary>
    /// The hardware of the animatables in the poses, when asked; the mixer has none.
    /// </summary>
    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        if (!includeSubAnimatableHardwareEffectors)
        {
            return new List<IHardwareEffector>();
        }
        return GetAllSubAnimatables(true).SelectMany(a => a.GetAnimatableDriver().GetHardwareEffectors(true)).ToList();
    }

    public ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        return null;
    }
}
