public class MovementDriverTarget : IAnimatableDriverTarget
{
    [Newtonsoft.Json.JsonIgnore]
    public IAnimatableDriver animatableDriver;

    public float targetMovement;

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public MovementDriverTarget(IAnimatableDriver animatableDriver, float targetMovement)
    {
        this.animatableDriver = animatableDriver;
        this.targetMovement = targetMovement;
    }

    public MovementDriverTarget()
    {

    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        this.animatableDriver = driver;
    }

    /// <summary>
    /// Equivalence requires the same driver instance, with positions equal to the 4 decimals that
    /// movement curves keep of their ends, so a part that a curve took to a target is at it.
    /// </summary>
    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if (!(other is MovementDriverTarget))
            return false;

        if ((other as MovementDriverTarget).animatableDriver != animatableDriver)
            return false;

        if (System.Math.Round((other as MovementDriverTarget).targetMovement, 4) != System.Math.Round(targetMovement, 4))
            return false;

        return true;
    }

    public IAnimatableDriverTarget Clone()
    {
        MovementDriverTarget clone = new MovementDriverTarget(animatableDriver, targetMovement);
        return clone;
    }
}
