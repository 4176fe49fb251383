using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// Used for converting a given list of CurveGenerationSamples to keyframes
/// This converts to animation curves first and uses those to generate the keyframes.
/// Because converting directly to keyframes, while possible, is a much steeper task.
/// </summary>
public class SamplesToKeyframesGenerator
{
    private List<CurveGenerationSample> samples;
    private BotAnimationTrack parentTrack;
    private float curveFitError;

    /// <summary>
    /// constructor, checks to make sure all samples are on the same animatable
    /// </summary>
    /// <param name="samples">The curve generation samples with which to you generate new curves and keyframes from</param>
    /// <param name="parentTrack">The track on which these keyframes should be placed</param>
    /// <param name="curveFitError">How much error to allow when fitting curves to the samples</param>
    public SamplesToKeyframesGenerator(List<CurveGenerationSample> samples, BotAnimationTrack parentTrack, float curveFitError) 
    {
        this.samples = samples;
        this.parentTrack = parentTrack;
        this.curveFitError = curveFitError;
        // A mixed set is only reported; the samples are kept.
        if (samples.Count > 0)
        {
            IAnimatable animatable = samples[0].driverTarget.GetAnimatableDriver().GetAnimatable();
            foreach(CurveGenerationSample sample in samples)
            {
                if(sample.driverTarget.GetAnimatableDriver().GetAnimatable() != animatable)
                {
                    Debug.LogError("Cannot create keyframes from multiple animatables");
                    return;
                }
            }
        }        
    }

    /// <returns>Dictionary with track targets and corrisponding keyframes for the given samples</returns>
    public Dictionary<BotAnimationTrack, List<BotKeyframe>> GenerateKeyframes()
    {
        Dictionary<BotAnimationTrack, List<BotKeyframe>> keyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();

        if (samples.Count == 0)
        {
            return keyframes;
        }

        //if this is a dimensional curve, break it up into several single dimensional tracks and convert each one individually
        //its the only way to preserve bezier tangents
        if (samples[0].driverTarget is DimensionalMovementDriverTarget)
        {
            List<List<CurveGenerationSample>> samplesPerDimension = new List<List<CurveGenerationSample>>();
            for(int i = 0; i < (samples[0].driverTarget as DimensionalMovementDriverTarget).targetMovements.Count;i++)
            {
                samplesPerDimension.Add(new List<CurveGenerationSample>());
            }

            foreach (CurveGenerationSample sample in samples)
            {
                DimensionalMovementDriverTarget target = sample.driverTarget as DimensionalMovementDriverTarget;
                for(int i = 0; i < target.targetMovements.Count; i++)
                {

                    MovementDriverTarget movementTarget = new MovementDriverTarget(target.animatableDriver, target.targetMovements[i].targetMovement);
                    samplesPerDimension[i].Add(new CurveGenerationSample(sample.timeInSeconds, movementTarget));
                }
            }
            for (int i = 0; i < samplesPerDimension.Count; i++)
            {
                // Assumes parentTrack is a DimensionalAnimationTrack whenever the samples are
                // dimensional.
                keyframes.Add(((parentTrack as DimensionalAnimationTrack).GetInternalTrackFromIndex(i)),
                    ConvertCurvesToKeyframes(new SamplesToMovementCurveGenerator(samplesPerDimension[i]).ConvertSamplesToCurves(curveFitError), (parentTrack as DimensionalAnimationTrack).GetInternalTrackFromIndex(i)));
            }
        }
        else
        {
            keyframes.Add(parentTrack,
                ConvertCurvesToKeyframes(new SamplesToMovementCurveGenerator(samples).ConvertSamplesToCurves(curveFitError),
                parentTrack));
        }

        return keyframes;
    }


    private List<BotKeyframe> ConvertCurvesToKeyframes(List<IMovementCurve> movementCurves, BotAnimationTrack keyframeTrack)
    {
        List<BotKeyframe> keyframes = new List<BotKeyframe>();

        for (int i = 0; i < movementCurves.Count; i++)
        {
            List<BotKeyframe> newKeyframes = movementCurves[i].ConvertToKeyframes(keyframeTrack);
            //if its a single keyframe, just add it
            if (newKeyframes.Count == 1 || !(newKeyframes[0] is MovementKeyframe))
            {
                keyframes.AddRange(newKeyframes);
            }
            //other wise handle the in tangent of frame 2
            else if (newKeyframes.Count == 2)
            {
                // For later curves the first keyframe coincides with the previous curve's end, so
                // only its out tangent is copied onto that keyframe.
                if (i == 0)
                {
                    keyframes.Add(newKeyframes[0]);
                    keyframes.Add(newKeyframes[1]);
                }
                else
                {
                    (keyframes[i] as MovementKeyframe).OutTangent = (newKeyframes[0] as MovementKeyframe).OutTangent;
                    keyframes.Add(newKeyframes[1]);
                }
            }
        }

        //To avoid overlap keyframes, boost any frames with overlap to the next one
        List<BotKeyframe> framesToRemove = new List<BotKeyframe>();
        for (int i = 1; i < keyframes.Count; i++)
        {
            // A duplicate frame moves one frame later; with three in a row the middle one is
            // removed.
            if (keyframes[i].Frame == keyframes[i - 1].Frame)
            {
                if (i + 1 < keyframes.Count && keyframes[i + 1].Frame == keyframes[i].Frame)
                {
                    framesToRemove.Add(keyframes[i]);
                }
                else
                {
                    keyframes[i].DirectSetFrame(keyframes[i].Frame + 1);
                    // A frame pushed to or past the clip length is dropped.
                    if (keyframes[i].Frame >= parentTrack.parentClip.durationInFrames)
                        framesToRemove.Add(keyframes[i]);
                }
            }
        }

        //if both keyframes have the same frame, remove the second one. Likely caused by rounding
        foreach (BotKeyframe k in framesToRemove)
        {
            keyframes.Remove(k);
        }

        return keyframes;
    }
}
