/// <summary>
/// A target that switches a driver on or off. It is compared by driver instance and flag, and
/// cloned with the same driver reference.
/// </summary>
public class OnOffDriverTarget : IAnimatableDriverTarget
{
    /// <summary>
    /// Not serialized; RebuildAfterDesierialization restores it after loading.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public IAnimatableDriver animatableDriver;

    public bool on;

    public OnOffDriverTarget(IAnimatableDriver animatableDriver, bool on)
    {
        this.animatableDriver = animatableDriver;
        this.on = on;
    }

    public OnOffDriverTarget()
    {

    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    /// <summary>
    /// Serial form of the flag: 1 when on, 0 when off.
    /// </summary>
    public float ConvertToFloatForSerial()
    {
        if (!on)
            return 0;
        else
            return 1;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        this.animatableDriver = driver;
    }

    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if (!(other is OnOffDriverTarget))
            return false;

        if ((other as OnOffDriverTarget).animatableDriver != animatableDriver)
            return false;

        if ((other as OnOffDriverTarget).on != on)
            return false;

        return true;
    }

    public IAnimatableDriverTarget Clone()
    {
        OnOffDriverTarget clone = new OnOffDriverTarget(animatableDriver, on);
        return clone;
    }
}
