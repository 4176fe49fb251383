/*
 * Converts a stick reading into a movement target each frame, either mapping the stick position
 * straight onto the configured range or treating it as a velocity. The reading is smoothed by the
 * input provider, dead-zoned and optionally inverted before use. The result is kept in
 * lastIncrementalMovement as the next frame's starting point. CreateOrRestoreConfiguration must
 * run before GetTarget to set the rate, configuration, start value and smoothing clamp.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stick axis (-1..1) drives a movement value: absolutely, centre at the middle of the range, or
/// incrementally, moving while the stick is pushed and holding where it is let go.
/// </summary>
public class StickMovementControlAxis : AbstractControlAxis
{
    protected float maxMovementPerSecond = 1.0f;
    protected float lastIncrementalMovement;

    /// <summary>
    /// One reused object hands the smoothing settings to the input provider on each read.
    /// </summary>
    private InputSystemProcessingConfig configPassThrough = new InputSystemProcessingConfig();

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        var trueConfig = configuration as StickMovementControlAxis_SerializedConfiguration;
        // Copied on every call, so a changed smoothing setting takes effect on the next frame.
        configPassThrough.smoothingMaster = trueConfig.smoothingMaster;
        float stick = inputProviders[0].ReadCurrent(configPassThrough);
        // Example: with deadZone 0.1, a reading of 0.08 becomes 0, while -0.15 passes unchanged.
        if (Mathf.Abs(stick) < trueConfig.deadZone)
        {
            stick = 0;
        }
        if (trueConfig.inverted)
        {
            stick = -stick;
        }

        float value;
        if (trueConfig.controlType == StickMovementControlAxis_SerializedConfiguration.ControlType.Incremental)
        {
            // Pushing toward +1 moves toward maxRange; a reversed range still clamps correctly.
            float direction = trueConfig.maxRange >= trueConfig.minRange ? 1f : -1f;
            // Example: for range 0..1 with a 1 s full move, speed 100, stick 0.5 and a 0.02 s
            // frame, the value grows by 0.01.
            value = lastIncrementalMovement + stick * direction * maxMovementPerSecond * Time.deltaTime * (trueConfig.speed / 100f);
            value = Mathf.Clamp(value, Mathf.Min(trueConfig.minRange, trueConfig.maxRange), Mathf.Max(trueConfig.minRange, trueConfig.maxRange));
        }
        else
        {
            // Maps -1..1 onto the range: stick 0 gives the midpoint, such as 0.5 for 0..1, and -1
            // gives minRange.
            value = Mathf.Lerp(trueConfig.minRange, trueConfig.maxRange, (stick + 1f) / 2f);
        }
        // Stored in both modes, so an Incremental step always starts from the last value output.
        lastIncrementalMovement = value;

        MovementDriverTarget target = new MovementDriverTarget(driver, value);
        if (onInputCallback != null && !Mathf.Approximately((cachedPreInputTarget as MovementDriverTarget).targetMovement, target.targetMovement))
        {
            onInputCallback.Invoke();
        }
        return target;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.SignedAnalog };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        float? maxSpeedInSeconds = controlMap.animatable.GetAnimatableDriver().GetMaximumSpeedOfMoveInSeconds(controlMap.animatable.GetAnimatableDriver().GetMinimumTarget(), controlMap.animatable.GetAnimatableDriver().GetMaximumTarget());
        if (maxSpeedInSeconds.HasValue)
        {
            maxMovementPerSecond = 1.0f / maxSpeedInSeconds.GetValueOrDefault();
        }
        if (configuration is StickMovementControlAxis_SerializedConfiguration)
        {
            this.configuration = configuration;
        }
        else
        {
            this.configuration = new StickMovementControlAxis_SerializedConfiguration()
            {
                controlType = StickMovementControlAxis_SerializedConfiguration.ControlType.Absolute,
                minRange = 0f,
                maxRange = 1f,
                deadZone = 0.1f,
                speed = 100f
            };
        }
        // Starts from the middle of the range, which is where a centred stick lands in Absolute
        // mode.
        lastIncrementalMovement = Mathf.Lerp((this.configuration as StickMovementControlAxis_SerializedConfiguration).minRange, (this.configuration as StickMovementControlAxis_SerializedConfiguration).maxRange, 0.5f);
        // Smoothing works on the raw stick span of -1 to 1.
        configPassThrough.smoothingClampRange = new Vector2(-1.0f, 1.0f);
    }
}
