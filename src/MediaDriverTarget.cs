/// <summary>
/// A point in a media keyframe for one driver, given by the keyframe and a time from its start.
/// Equivalence checks and cloning work on these references and the time.
/// </summary>
public class MediaDriverTarget : IAnimatableDriverTarget
{
    /// <summary>
    /// Not serialized, so RebuildAfterDesierialization must restore it after loading, or the driver
    /// check in IsEquivilent fails.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public IAnimatableDriver animatableDriver;

    public MediaKeyframe parentKeyframe;
    public float timeFromStart;

    public MediaDriverTarget(IAnimatableDriver animatableDriver, MediaKeyframe parentKeyframe, float timeFromStart)
    {
        this.animatableDriver = animatableDriver;

        this.parentKeyframe = parentKeyframe;
        this.timeFromStart = timeFromStart;
    }

    public MediaDriverTarget()
    {

    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        this.animatableDriver = driver;
    }

    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if (!(other is MediaDriverTarget))
            return false;

        if ((other as MediaDriverTarget).animatableDriver != animatableDriver)
            return false;

        if ((other as MediaDriverTarget).parentKeyframe != parentKeyframe)
            return false;

        // Times are matched within Unity's float tolerance rather than exactly.
        if (!UnityEngine.Mathf.Approximately((other as MediaDriverTarget).timeFromStart, timeFromStart))
            return false;

        return true;
    }

    public IAnimatableDriverTarget Clone()
    {
        // The clone shares the same driver and keyframe instances as this target.
        MediaDriverTarget clone = new MediaDriverTarget(animatableDriver, parentKeyframe, timeFromStart);
        return clone;
    }
}
