/// <summary>
/// Pairs a playback time in seconds with the driver target that applies at that time, and only
/// stores the two values.
/// </summary>
public class CurveGenerationSample
{
    public float timeInSeconds;
    public IAnimatableDriverTarget driverTarget;

    public CurveGenerationSample(float timeInSeconds, IAnimatableDriverTarget driverTarget)
    {
        this.driverTarget = driverTarget;
        this.timeInSeconds = timeInSeconds;
    }
}
