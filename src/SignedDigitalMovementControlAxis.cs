/*
 * Turns a three-state input into a movement target that glides toward min, max or a resting value,
 * at a rate derived from how long the driven animatable takes for a full-range move.
 * CreateOrRestoreConfiguration must run first to set the rate, the configuration and the start
 * position. Each GetTarget call then advances lastIncrementalMovement by at most one step and
 * reports input when the result differs from the target cached before input.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A signed digital control moves a target toward max (at 1) or min (at -1) at a rate set by speed
/// and the driver's full-range move time; at 0 it returns to neutral or, incrementally, holds.
/// </summary>
public class SignedDigitalMovementControlAxis : AbstractControlAxis
{
    protected float maxMovementPerSecond = 1.0f;
    protected float lastIncrementalMovement;

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        var config = configuration as SignedDigitalMovementControlAxis_SerializedConfiguration;
        float reading = inputProviders[0].ReadCurrent(null);
        // Example: with a full-range move of 2 s, maxMovementPerSecond is 0.5; at speed 50 and a
        // 0.02 s frame, step = 0.5 × 0.02 × 0.5 = 0.005.
        float step = maxMovementPerSecond * Time.deltaTime * (config.speed / 100f);
        // In Incremental mode a zero reading targets the current value, so MoveTowards leaves it
        // where it is.
        float goal = reading > 0 ? config.max : reading < 0 ? config.min
            : config.controlType == SignedDigitalMovementControlAxis_SerializedConfiguration.ControlType.ReturnToNeutral ? config.neutral : lastIncrementalMovement;
        lastIncrementalMovement = Mathf.MoveTowards(lastIncrementalMovement, goal, step);

        MovementDriverTarget target = new MovementDriverTarget(driver, lastIncrementalMovement);
        if (onInputCallback != null && !Mathf.Approximately((cachedPreInputTarget as MovementDriverTarget).targetMovement, target.targetMovement))
        {
            onInputCallback();
        }
        return target;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        float? maxSpeedInSeconds = controlMap.animatable.GetAnimatableDriver().GetMaximumSpeedOfMoveInSeconds(controlMap.animatable.GetAnimatableDriver().GetMinimumTarget(), controlMap.animatable.GetAnimatableDriver().GetMaximumTarget());
        if (maxSpeedInSeconds.HasValue)
        {
            // Without a known move time, the rate stays at 1 unit per second.
            maxMovementPerSecond = 1.0f / maxSpeedInSeconds.GetValueOrDefault();
        }
        if (configuration is SignedDigitalMovementControlAxis_SerializedConfiguration)
        {
            this.configuration = configuration;
        }
        else
        {
            this.configuration = new SignedDigitalMovementControlAxis_SerializedConfiguration()
            {
                controlType = SignedDigitalMovementControlAxis_SerializedConfiguration.ControlType.ReturnToNeutral,
                min = 0f,
                max = 1f,
                neutral = 0.5f,
                speed = 100f
            };
        }
        // Each configure restarts the glide from neutral.
        lastIncrementalMovement = (this.configuration as SignedDigitalMovementControlAxis_SerializedConfiguration).neutral;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.SignedDigital };
    }
}
