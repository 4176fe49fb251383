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
    /// Equivalence requires the same driver instance, with positions compared using
    /// Mathf.Approximately.
    /// </summary>
    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if (!(other is MovementDriverTarget))
            return false;

        if ((other as MovementDriverTarget).animatableDriver != animatableDriver)
            return false;

        if (!UnityEngine.Mathf.Approximately((other as MovementDriverTarget).targetMovement, targetMovement))
            return false;

        return true;
    }

    public IAnimatableDriverTarget Clone()
    {
        MovementDriverTarget clone = new MovementDriverTarget(animatableDriver, targetMovement);
        return clone;
    }
}
