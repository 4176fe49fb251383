/*
 * A trigger target that carries nothing but its driver. The driver is left out of JSON, so the
 * parameterless constructor plus RebuildAfterDesierialization restore it after loading.
 */
using Newtonsoft.Json;

public class TriggerDriverTarget : IAnimatableDriverTarget
{
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;
    
    public TriggerDriverTarget(IAnimatableDriver animatableDriver)
    {
        this.animatableDriver = animatableDriver;
    }

    public TriggerDriverTarget() { }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    //this is not used, but I need something to put in the serial File
    public float ConvertToFloatForSerial()
    {
        return 1;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        animatableDriver = driver;
    }

    /// <summary>
    /// Equivalent only when the other target is also a trigger and refers to the same driver
    /// object; a null other fails the type test and gives false.
    /// </summary>
    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if(!(other is TriggerDriverTarget))
        {
            return false;
        }
        if((other as TriggerDriverTarget).animatableDriver != animatableDriver)
        {
            return false;
        }

        return true;
    }

    public IAnimatableDriverTarget Clone()
    {
        return new TriggerDriverTarget(animatableDriver);
    }
}
