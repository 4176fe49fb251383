/*
 * Turns the time-stamped driver-target samples of one driver into movement curves. Plain movement
 * samples become (time, value) points, which CurveFit fits into cubic Béziers. Dimensional samples
 * are fitted per dimension, then every dimension is split at all dimensions' breakpoints so their
 * segments line up, and matching segments are combined. Trigger samples become one curve each, and
 * on/off samples one curve per change of state. All curves use the first sample's driver and that
 * driver's hardware effectors.
 */
using System.Collections.Generic;
using UnityEngine;
using burningmime.curves;
using BotTangoSerial;

public class SamplesToMovementCurveGenerator
{
    private List<CurveGenerationSample> samplesToConvert;

    public SamplesToMovementCurveGenerator(List<CurveGenerationSample> samples)
    {
        samplesToConvert = samples;
    }

    /// <summary>
    /// Returns an empty list for no samples and null for an unsupported target type. The first
    /// sample's target type decides the branch, and every later sample is cast to that same type.
    /// </summary>
    public List<IMovementCurve> ConvertSamplesToCurves(float fitError)
    {
        List<IMovementCurve> movementCurves = new List<IMovementCurve>();

        if (samplesToConvert.Count > 0)
        {
            IAnimatableDriver driver = samplesToConvert[0].driverTarget.GetAnimatableDriver();
            if (samplesToConvert[0].driverTarget is MovementDriverTarget)
            {
                List<Vector2> allPoints = new List<Vector2>();    
                for(int i = 0; i < samplesToConvert.Count; i++)
                {
                    // Each point is (time in seconds, target movement), so the fitted curves run
                    // along the time axis.
                    allPoints.Add(new Vector2(samplesToConvert[i].timeInSeconds, (samplesToConvert[i].driverTarget as MovementDriverTarget).targetMovement));
                }

                CubicBezier[] allBezierCurves = CurveFit.Fit(allPoints, fitError);
                for(int i = 0; i < allBezierCurves.Length; i++)
                {
                    // Each fitted cubic becomes its own CurvedDriverMovementCurve, in the order
                    // Fit returns them.
                    movementCurves.Add(new CurvedDriverMovementCurve(driver, CubicCurveToBezierCurve(allBezierCurves[i]), driver.GetHardwareEffectors(false)));

                }
            }
            else if (samplesToConvert[0].driverTarget is DimensionalMovementDriverTarget)
            {                
                //create an list of value lists for each dimensional movement target
                List<List<Vector2>> movementValuesPerDimension = new List<List<Vector2>>();
                // The first sample's dimension count sets how many point lists exist; dimension j
                // of every sample goes to list j.
                for (int i = 0; i < (samplesToConvert[0].driverTarget as DimensionalMovementDriverTarget).targetMovements.Count; i++)
                {
                    movementValuesPerDimension.Add(new List<Vector2>());
                }

                for (int i = 0; i < samplesToConvert.Count; i++)
                {
                    DimensionalMovementDriverTarget driverTarget = samplesToConvert[i].driverTarget as DimensionalMovementDriverTarget; ;
                    //add all those corrilating points to the list for all dimensions
                    for (int j = 0; j < driverTarget.targetMovements.Count; j++)
                    {
                        movementValuesPerDimension[j].Add(new Vector2(samplesToConvert[i].timeInSeconds, driverTarget.targetMovements[j].targetMovement));
                    }
                }

                //now fit a bezier curve to each one
                List<CubicBezier[]> allBezierCurvesPerDimension = new List<CubicBezier[]>();
                for (int i = 0; i < movementValuesPerDimension.Count; i++)
                {
                    // Each dimension is fitted on its own, so dimensions usually break into
                    // segments at different times.
                    allBezierCurvesPerDimension.Add(CurveFit.Fit(movementValuesPerDimension[i], fitError));
                }

                //now for each dimension, add the bezier
                List<List<BezierCurve>> bezierCurvesPerDimension = new List<List<BezierCurve>>();
                for (int i = 0; i < allBezierCurvesPerDimension.Count; i++)
                {
                    bezierCurvesPerDimension.Add(new List<BezierCurve>());
                    for (int j = 0; j < allBezierCurvesPerDimension[i].Length; j++)
                    {
                        bezierCurvesPerDimension[i].Add(CubicCurveToBezierCurve(allBezierCurvesPerDimension[i][j]));
                    }
                }

                //now we need to sort through and find time overlaps between different dimesions of the same sequential set
                List<float> overlapPoints = new List<float>();
                for (int i = 0; i < bezierCurvesPerDimension.Count; i++)
                {
                    for (int j = 0; j < bezierCurvesPerDimension[i].Count; j++)
                    {
                        // Skipping j == 0 leaves out each dimension's first segment start, which
                        // is the first sample time shared by all dimensions; Contains drops exact
                        // duplicates. For example, dimension A starting segments at 0 and 0.5 and
                        // dimension B at 0, 0.3 and 0.7 give 0.3, 0.5, 0.7.
                        if (j != 0 && !overlapPoints.Contains(bezierCurvesPerDimension[i][j].Start.X))
                        {
                            overlapPoints.Add(bezierCurvesPerDimension[i][j].Start.X);
                        }
                    }
                }
                // Sorted order is needed because SplitCurvesForTimePoints walks the points with
                // one forward index.
                overlapPoints.Sort();
                
                //now break up all the curves with new breakpoints so they all match
                int maxNumCurves = 0;
                for (int i = 0; i < bezierCurvesPerDimension.Count; i++)
                {
                    // After splitting, every dimension breaks at the union of the breakpoints. In
                    // the example above, A is cut at 0.3 and 0.7 and B at 0.5, so both get
                    // segments starting at 0, 0.3, 0.5 and 0.7.
                    List<BezierCurve> newCurves = SplitCurvesForTimePoints(bezierCurvesPerDimension[i], overlapPoints);
                    bezierCurvesPerDimension[i] = newCurves;

                    if (newCurves.Count > maxNumCurves)
                    {
                        maxNumCurves = newCurves.Count;
                    }
                }

                // Segment i of each dimension now covers the same time span, so the segments are
                // combined into one multi-dimensional curve per span.
                for (int i = 0; i < maxNumCurves; i++)
                {
                    List<BezierCurve> newCurveList = new List<BezierCurve>();
                    for(int j = 0; j < bezierCurvesPerDimension.Count; j++)
                    {
                        newCurveList.Add(bezierCurvesPerDimension[j][i]);
                    }
                    movementCurves.Add(new DimensionalCurvedDriverMovementCurve(driver,newCurveList, driver.GetHardwareEffectors(false)));
                }
            }
            else if(samplesToConvert[0].driverTarget is TriggerDriverTarget)
            {
                for(int i = 0; i < samplesToConvert.Count; i++)
                {
                    // Every trigger sample becomes its own curve at its own time.
                    movementCurves.Add(new TriggerEffectorMovementCurve(driver, samplesToConvert[i].timeInSeconds, driver.GetHardwareEffectors(false)));
                }
            }
            else if (samplesToConvert[0].driverTarget is OnOffDriverTarget)
            {
                bool currentOn = (samplesToConvert[0].driverTarget as OnOffDriverTarget).on;
                // On/off samples collapse to switches: one curve for the first sample and one for
                // each change of state. For example, on, on, off, off, on at 0 to 4 s give on at 0
                // s, off at 2 s and on at 4 s.
                movementCurves.Add(new OnOffEffectorMovementCurve(driver, currentOn, samplesToConvert[0].timeInSeconds, driver.GetHardwareEffectors(false)));
                
                for (int i = 1; i < samplesToConvert.Count; i++)
                {
                    bool on = (samplesToConvert[i].driverTarget as OnOffDriverTarget).on;
                    if(on != currentOn)
                    {
                        // Flipping currentOn is the same as taking the new sample's state, since
                        // the two differ.
                        currentOn = !currentOn;
                        movementCurves.Add(new OnOffEffectorMovementCurve(driver, currentOn, samplesToConvert[i].timeInSeconds, driver.GetHardwareEffectors(false)));
                    }
                }
            }
            else
            {
                Debug.LogError("I don't know how to turn that kind of sample into curves yet!");
                return null;
            }
        }

        return movementCurves;
    }

    private BezierCurve CubicCurveToBezierCurve(CubicBezier bezier)
    {
        Point start = new Point(bezier.p0.x, bezier.p0.y);
        // BezierCurve takes its control points as offsets from their end points. With p0 (0,0), p1
        // (0.2,0.5), p2 (0.8,1) and p3 (1,1), it gets start2 (0.2,0.5) and end2 (-0.2,0).
        Point start2 = new Point(bezier.p1.x - bezier.p0.x, bezier.p1.y - bezier.p0.y);
        Point end2 = new Point(bezier.p2.x - bezier.p3.x, bezier.p2.y - bezier.p3.y);
        Point end = new Point(bezier.p3.x, bezier.p3.y);
        return new BezierCurve(start, start2, end, end2);
    }

    private List<BezierCurve> SplitCurvesForTimePoints(List<BezierCurve> curves, List<float> bisectTimePoints)
    {
        //make sure there's no overlap between the intended split points and any of the curve points
        List<float> newBisectTimePoints = new List<float>();

        // A point lying at any curve's start or end time, within Mathf.Approximately, is dropped
        // because that curve already breaks there.
        foreach (float timePoint in bisectTimePoints)
        {
            bool atSegmentEnd = false;
            foreach (BezierCurve curve in curves)
            {
                if(Mathf.Approximately(curve.StartTime, timePoint) || Mathf.Approximately(curve.EndTime, timePoint))
                {
                    atSegmentEnd = true;
                }
                if(atSegmentEnd)
                {
                    break;
                }
            }
            if (!atSegmentEnd)
            {
                newBisectTimePoints.Add(timePoint); 
            }
        }
        // Only the local reference changes; the caller's list of points is untouched.
        bisectTimePoints = newBisectTimePoints;


        if (bisectTimePoints.Count == 0 || curves.Count == 0)
        {
            return curves;
        }

        List<BezierCurve> returnCurves = new List<BezierCurve>();
        if (curves.Count > 0)
        {
            // One index runs over the sorted points across all curves and moves on only after a
            // split.
            int currentBisectPointIndex = 0;
            for (int i = 0; i < curves.Count; i++)
            {
                //if there are still times ready to split
                if (currentBisectPointIndex < bisectTimePoints.Count)
                {
                    BezierCurve currentCurve = curves[i];
                    float currentBisectTimePoint = bisectTimePoints[currentBisectPointIndex];
                    float currentCurveRemainingStartTime = currentCurve.Start.X; 
                    float currentCurveRemainingEndTime = currentCurve.End.X;

                    // A point strictly inside the remaining span splits it. The first piece is
                    // kept and splitting continues on the second, so a curve holding several
                    // points is cut at each in turn.
                    while (currentBisectTimePoint > currentCurveRemainingStartTime && currentBisectTimePoint < currentCurveRemainingEndTime)
                    {
                        BezierCurve first = null;
                        BezierCurve second = null;
                        currentCurve.Bisect(currentBisectTimePoint, out first, out second, 0.0001f);

                        if (first != null)
                        {
                            returnCurves.Add(first);
                        }
                        if (second == null)
                        {
                            break;
                        }
                        currentCurve = second;
                        currentCurveRemainingStartTime = currentBisectTimePoint;
                        currentBisectPointIndex++;
                        if (currentBisectPointIndex >= bisectTimePoints.Count)
                        {
                            break;
                        }
                        currentBisectTimePoint = bisectTimePoints[currentBisectPointIndex];
                    }

                    // Adds the last remaining piece, or the whole curve when no point fell inside
                    // it.
                    returnCurves.Add(currentCurve);
                }
                else
                {
                    // Once every point has been used, the remaining curves pass through unchanged.
                    returnCurves.Add(curves[i]);
                }
            }
        }
        return returnCurves;
    }
}
