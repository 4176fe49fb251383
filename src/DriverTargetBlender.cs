/*
 * Combines weighted driver targets into one target whose type comes from the first non-null key.
 * Movement and dimensional targets become weighted averages. On/off targets stay on only if every
 * one is on. Triggers pass through unchanged. A type mismatch logs an error and yields null, as do
 * an empty dictionary and unhandled types.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DriverTargetBlender
{
    public static IAnimatableDriverTarget Blend(Dictionary<IAnimatableDriverTarget, float> targets)
    {
        if (targets.Count == 0)
            return null;

        List<IAnimatableDriverTarget> targetsList = new List<IAnimatableDriverTarget>(targets.Keys);

        // A single entry is returned as it is, whatever its weight.
        if(targets.Count == 1)
        {
            return targetsList[0];
        }

        IAnimatableDriverTarget driverTarget = null;
        for (int i = 0; i < targetsList.Count; i++)
        {
            if (targetsList[i] != null)
            {
                driverTarget = targetsList[i];
                break;
            }
        }

        if (driverTarget == null)
            return null;

        // For triggers no weighting applies: the first target is returned unless some key is null.
        if(driverTarget is TriggerDriverTarget)
        {
            foreach (var target in targetsList)
            {
                if (target == null)
                    return null;
            }
            return driverTarget;
        }
        // The result is the sum of movement times weight, divided by the summed weight. Movement
        // 0.2 with weight 1 and 0.8 with weight 3 gives (0.2 + 2.4) / 4 = 0.65.
        if (driverTarget is MovementDriverTarget)
        {
            float weight = 0;
            float weightedTotalMovement = 0;
            foreach (var target in targetsList)
            {
                if (!(target is MovementDriverTarget))
                {
                    Debug.LogError("Target type mismatch for blending");
                    return null;
                }
                weight += targets[target];
                weightedTotalMovement += (target as MovementDriverTarget).targetMovement * targets[target];
            }
            // The blended result is bound to the driver of the chosen first target.
            return new MovementDriverTarget(driverTarget.GetAnimatableDriver(), weightedTotalMovement / weight);
        }
        // Each channel is averaged separately with the same weights. The channel count comes from
        // the chosen target, so targets are read by index up to that count.
        if (driverTarget is DimensionalMovementDriverTarget)
        {
            float weight = 0;
            List<float> weightedTotalMovements = new List<float>();
            for (int i = 0; i < (driverTarget as DimensionalMovementDriverTarget).targetMovements.Count; i++)
            {
                weightedTotalMovements.Add(0);
            }

            foreach (var target in targetsList)
            {
                weight += targets[target];
                if (!(target is DimensionalMovementDriverTarget))
                {
                    Debug.LogError("Target type mismatch for blending");
                    return null;
                }
                for (int i = 0; i < (driverTarget as DimensionalMovementDriverTarget).targetMovements.Count; i++)
                {
                    weightedTotalMovements[i] += (target as DimensionalMovementDriverTarget).targetMovements[i].targetMovement * targets[target];
                }
            }

            List<MovementDriverTarget> resultTargets = new List<MovementDriverTarget>();
            for (int i = 0; i < (driverTarget as DimensionalMovementDriverTarget).targetMovements.Count; i++)
            {
                float finalMovement = weightedTotalMovements[i] / weight;
                resultTargets.Add(new MovementDriverTarget(driverTarget.GetAnimatableDriver(), finalMovement));
            }

            return new DimensionalMovementDriverTarget(driverTarget.GetAnimatableDriver(), resultTargets);
        }
        // On/off blending is a logical AND: one off target turns the result off, and weights are
        // ignored.
        if(driverTarget is OnOffDriverTarget)
        {
            bool result = true;
            foreach (var target in targetsList)
            {
                if (!(target is OnOffDriverTarget))
                {
                    Debug.LogError("Target type mismatch for blending");
                    return null;
                }
                if (!(target as OnOffDriverTarget).on)
                {
                    result = false;
                }                    
            }
            return new OnOffDriverTarget(driverTarget.GetAnimatableDriver(), result);
        }
        return null;
    }
}
