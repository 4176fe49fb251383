/*
 * A driver target made of an ordered list of per-channel MovementDriverTargets for one driver. The
 * driver reference is skipped by JSON serialization. After deserializing through the parameterless
 * constructor, RebuildAfterDesierialization must be called to reattach the driver.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class DimensionalMovementDriverTarget : IAnimatableDriverTarget
{
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;

    public List<MovementDriverTarget> targetMovements;

    public DimensionalMovementDriverTarget(IAnimatableDriver animatableDriver, List<MovementDriverTarget> targetMovements)
    {
        this.animatableDriver = animatableDriver;
        this.targetMovements = targetMovements;
    }

    public DimensionalMovementDriverTarget()
    {

    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        animatableDriver = driver;        
    }

    /// <summary>
    /// Equivalence needs the same driver instance and the same channel count, with each pair of
    /// channels equivalent in order.
    /// </summary>
    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if (!(other is DimensionalMovementDriverTarget))
            return false;

        DimensionalMovementDriverTarget dimensionalOther = other as DimensionalMovementDriverTarget;
        if (dimensionalOther.animatableDriver != animatableDriver)
            return false;

        if (dimensionalOther.targetMovements.Count != targetMovements.Count)
            return false;

        for (int i = 0; i < targetMovements.Count; i++)
        {
            if (!dimensionalOther.targetMovements[i].IsEquivilent(targetMovements[i]))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Each channel target is cloned; the driver reference is shared.
    /// </summary>
    public IAnimatableDriverTarget Clone()
    {
        DimensionalMovementDriverTarget clone = new DimensionalMovementDriverTarget(this.animatableDriver, new List<MovementDriverTarget>());
        foreach (var targetMovement in targetMovements)
        {
            clone.targetMovements.Add(targetMovement.Clone() as MovementDriverTarget);
        }

        return clone;
    }
}
