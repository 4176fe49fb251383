using System.Collections.Generic;
using UnityEngine;
using BotTangoSerial; 

/// <summary>
/// Convert the animation curves of a sub animatable for a given driver curve by sampling the driver at a given fps
/// </summary>
public class SubAnimatableCurveSampler
{
    /// <summary>
    /// Maximum error passed to the curve fitter; a smaller value yields more, shorter Bezier
    /// segments.
    /// </summary>
    private const float CURVE_FIT_ERROR = 0.01f;
    private const int SAMPLES_PER_SECOND = 60;
     
    //samples collected for each sub animatable driver
    private Dictionary<IAnimatableDriver, List<CurveGenerationSample>> allSamples = new Dictionary<IAnimatableDriver, List<CurveGenerationSample>>();

    private IAnimatableDriver driver;
    private IMovementCurve movementCurve;

    public SubAnimatableCurveSampler(IAnimatableDriver driver, IMovementCurve movementCurve)
    {
        this.driver = driver;
        this.movementCurve = movementCurve;
    }

    /// <summary>
    /// Sample the driver curve to create a list of new driver curves using its real time manipulation data. 
    /// </summary>
    public List<IMovementCurve> GetSampledCurvesForMovementCurve()
    {
        List<IMovementCurve> returnList = new List<IMovementCurve>();
        float durationInSeconds = movementCurve.GetDurrationInMS() / 1000f;
        // Whole sample intervals that fit in the duration, e.g. 1.26 s gives Floor(75.6) = 75,
        // sampled at t = 0 to 75/60 s.
        long totalSamples = (long)Mathf.Floor(SAMPLES_PER_SECOND * durationInSeconds);
        
        float startTimeInSeconds = movementCurve.GetStartTimeInMS() / 1000f;
        // True only when duration times 60 is a whole number, e.g. 1.5 s gives 90 - 90 = 0; the
        // last sample is then the end time, which otherwise is sampled separately below.
        bool lastSampleIsAtEnd = Mathf.Approximately(SAMPLES_PER_SECOND * durationInSeconds - totalSamples, 0f);
        float timeInterval = 1f / SAMPLES_PER_SECOND;

        //if the curve has no duration, just return a new curve from the current state to its end target
        if (movementCurve.GetDurrationInMS() == 0)
        {
            IAnimatableDriverTarget driverTarget = movementCurve.GetDriverTargetForPlaybackTimeInMS(movementCurve.GetStartTimeInMS() + movementCurve.GetDurrationInMS());
            if (driverTarget != null)
            {                
                List<IAnimatableDriverTarget> subDriverTargets = driver.GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(driverTarget, true);
                float timeInSeconds = movementCurve.GetStartTimeInSeconds();
                for (int i = 0; i < subDriverTargets.Count; i++)
                {
                    if (subDriverTargets[i] is MovementDriverTarget)
                    {
                        // Both end points share the same time, so the curve is a vertical step;
                        // the zero tangents keep it straight.
                        Point start = new Point(timeInSeconds, ((subDriverTargets[i].GetAnimatableDriver().GetCurrentTarget()) as MovementDriverTarget).targetMovement);
                        Point end = new Point(timeInSeconds, (subDriverTargets[i]as MovementDriverTarget).targetMovement);
                        Point start2 = new Point(0, 0);
                        Point end2 = new Point(0, 0);                        
                        returnList.Add(new CurvedDriverMovementCurve(subDriverTargets[i].GetAnimatableDriver(), new BezierCurve(start, start2, end, end2), subDriverTargets[i].GetAnimatableDriver().GetHardwareEffectors(false)));
                    }
                    else if (subDriverTargets[i] is DimensionalMovementDriverTarget)
                    {
                        DimensionalMovementDriverTarget dimTarget = subDriverTargets[i] as DimensionalMovementDriverTarget;
                        List<BezierCurve> bezierCurves = new List<BezierCurve>();
                        for(int j = 0;  j < dimTarget.targetMovements.Count; j++)
                        {
                            Point start = new Point(timeInSeconds, (((subDriverTargets[i].GetAnimatableDriver().GetCurrentTarget()) as DimensionalMovementDriverTarget).targetMovements[j]).targetMovement);
                            Point end = new Point(timeInSeconds, ((subDriverTargets[i] as DimensionalMovementDriverTarget).targetMovements[j]).targetMovement);
                            Point start2 = new Point(0, 0);
                            Point end2 = new Point(0, 0);
                            bezierCurves.Add(new BezierCurve(start, start2, end, end2));
                        }
                        returnList.Add(new DimensionalCurvedDriverMovementCurve(subDriverTargets[i].GetAnimatableDriver(), bezierCurves, dimTarget.GetAnimatableDriver().GetHardwareEffectors(false)));
                    }
                    else
                    {
                        Debug.LogError("I don't know how to turn that kind of sample into curves yet!");
                        // One unknown target type aborts the whole result with null, discarding
                        // curves already built.
                        return null;
                    }
                }
            }
            // Empty when the curve has no target at its end time.
            return returnList;
        }

        List<IAnimatable> allSubAnimatables = driver.GetAllSubAnimatables(false);
        for (int i = 0; i < allSubAnimatables.Count; i++)
        {
            // A driver already present was added as a sibling or seen before; it is skipped so its
            // sample list is not replaced.
            if (allSamples.ContainsKey(allSubAnimatables[i].GetAnimatableDriver()))
            {
                Debug.LogWarning("Trying to sample an animatable twice... weighting hasn't been figured out yet");
                continue;
            }
            allSamples.Add(allSubAnimatables[i].GetAnimatableDriver(), new List<CurveGenerationSample>());
            // Siblings get sample lists too, since SampleForTime indexes allSamples by each
            // returned sub target's driver and would throw on a missing key.
            IEnumerable<IAnimatable> siblings = allSubAnimatables[i].GetAnimatableDriver().GetAllSiblingAnimatables();
            foreach (IAnimatable sibling in siblings)
            {
                if (!allSamples.ContainsKey(sibling.GetAnimatableDriver()))
                {
                    allSamples.Add(sibling.GetAnimatableDriver(), new List<CurveGenerationSample>());
                }
            }
        }

        //for each individual time step
        for (int i = 0; i <= totalSamples; i++)
        {
            // Time is computed from the index rather than accumulated, so float error does not
            // build up across samples.
            SampleForTime(startTimeInSeconds + (timeInterval * i)); 
        }

        //get final frame in event it does not fall within the total samples
        if (!lastSampleIsAtEnd)
        {
            SampleForTime(startTimeInSeconds + (movementCurve.GetDurrationInMS() / 1000f));
        }

        //Convert each list of samples to a new list of driver movementCurves
        foreach (IAnimatableDriver key in allSamples.Keys)
        {
            returnList.AddRange(new SamplesToMovementCurveGenerator(allSamples[key]).ConvertSamplesToCurves(CURVE_FIT_ERROR));
        }
        return returnList;
    }

    private void SampleForTime(float timeInSeconds)
    {
        // Rounded to the nearest millisecond, e.g. 1/60 s gives 16.67 ms, stored as 17.
        long playbackTimeInMS = (long)Mathf.Round(timeInSeconds * 1000f);
        IAnimatableDriverTarget driverTarget = movementCurve.GetDriverTargetForPlaybackTimeInMS(playbackTimeInMS);
        if (driverTarget != null)
        {
            List<IAnimatableDriverTarget> subDriverTargets = driver.GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(driverTarget, true);
            for (int i = 0; i < subDriverTargets.Count; i++)
            {
                IAnimatableDriverTarget subTarget = subDriverTargets[i];
                allSamples[subTarget.GetAnimatableDriver()].Add(new CurveGenerationSample(timeInSeconds, subTarget));
            }
        }
    }
}
