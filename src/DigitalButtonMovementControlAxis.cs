/*
 * Moves a position target with one or two digital buttons. Each GetTarget call picks a direction
 * of -1, 0 or 1 according to the mode. It then advances lastIncrementalMovement by direction times
 * maxMovementPerSecond times frame time times the speed percent, and clamps the result. The
 * position persists between calls, so the target ramps over frames instead of jumping.
 * CreateOrRestoreConfiguration sets the per-second rate from the animatable's driver and must run
 * before GetTarget.
 */
using System.Collections.Generic;
using UnityEngine;

public class DigitalButtonMovementControlAxis : AbstractControlAxis {
    /// <summary>
    /// Fraction of the full range covered per second. It defaults to 1 and becomes 1 divided by the
    /// driver's full-range move time when the driver reports one; for example, 2 seconds gives 0.5.
    /// </summary>
    protected float maxMovementPerSecond = 1.0f;
    /// <summary>
    /// Current position, carried between calls. Every mode returns a target built from it.
    /// </summary>
    protected float lastIncrementalMovement = 0;

    public override int GetNumerOfExpectedBindings() {
        DigitalButtomMovementControlAxis_SerializedConfiguration config = configuration as DigitalButtomMovementControlAxis_SerializedConfiguration;
        if (config.controlType == DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.TwoButtonIncremental || config.controlType == DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.TwoButtonReturnToNeutral)
            return 2;
        return 1;
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver) {
        float target = 0;
        DigitalButtomMovementControlAxis_SerializedConfiguration config = configuration as DigitalButtomMovementControlAxis_SerializedConfiguration;

        // A button counts as held when its reading is above 0; no read settings are passed.
        float readingPlus = inputProviders[0].ReadCurrent(null);
        float readingNeg = 0;
        // If the second button is not connected, readingNeg stays 0.
        if (inputProviders[1].Connected())
            readingNeg = inputProviders[1].ReadCurrent(null);

        // Scaling by frame time makes the speed per second independent of the frame rate.
        float deltaModifier = Time.deltaTime;

        float delta = 0;
        switch (config.controlType) {
            case DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.SingleButtonReturnToNeutral:
                // Holding the button raises the value and releasing it lowers it. Example at speed
                // 100, rate 1 and 60 fps: each step is about 0.0167, so the position goes from 0
                // to 1 in about 60 frames.
                if (readingPlus > 0)
                    delta = 1;
                else
                    delta = -1;
                lastIncrementalMovement += delta * maxMovementPerSecond * deltaModifier * (config.speed / 100f);
                // Mathf.Clamp expects its low bound first, so the bounds are swapped when min
                // exceeds max.
                if (config.min > config.max)
                    lastIncrementalMovement = Mathf.Clamp(lastIncrementalMovement, config.max, config.min);
                else
                    lastIncrementalMovement = Mathf.Clamp(lastIncrementalMovement, config.min, config.max);
                break;
            case DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.TwoButtonReturnToNeutral:
                // With no second button, the position is left unchanged.
                if (!inputProviders[1].Connected()) {
                    target = lastIncrementalMovement;
                }
                else {
                    // The first button lowers the value and the second raises it. Equal readings
                    // leave delta at 0, which starts the return to neutral below.
                    if (readingPlus > readingNeg)
                        delta = -1;
                    else if (readingNeg > readingPlus)
                        delta = 1;
                    bool neededDeltaDown = false;
                    bool neededDeltaUp = false;
                    // The flags record a return to neutral so the step can be clamped at neutral
                    // rather than overshooting it.
                    if (delta == 0 && !Mathf.Approximately(lastIncrementalMovement, config.neutral)) {
                        if (lastIncrementalMovement > config.neutral) {
                            delta = -1;
                            neededDeltaDown = true;
                        }
                        else if (lastIncrementalMovement < config.neutral) {
                            delta = 1;
                            neededDeltaUp = true;
                        }
                    }

                    lastIncrementalMovement += delta * maxMovementPerSecond * deltaModifier * (config.speed / 100f);
                    // Example with neutral 0.5, position 0.51 and a step of 0.0167: the position
                    // would land at 0.4933, so it is set to 0.5 instead.
                    if (neededDeltaDown) {
                        if (lastIncrementalMovement < config.neutral)
                            lastIncrementalMovement = config.neutral;
                    }
                    else if (neededDeltaUp) {
                        if (lastIncrementalMovement > config.neutral)
                            lastIncrementalMovement = config.neutral;
                    }
                    else {
                        // Button-driven moves in this mode are clamped to 0 to 1, not to min and
                        // max.
                        lastIncrementalMovement = Mathf.Clamp(lastIncrementalMovement, 0, 1);
                    }
                }
                break;
            case DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.TwoButtonIncremental:
                if (!inputProviders[1].Connected()) {
                    target = lastIncrementalMovement;
                }
                else {
                    // The position moves only when exactly one button is held: the first lowers it
                    // and the second raises it. Both held or neither held leaves it still.
                    if (readingPlus > 0 && Mathf.Approximately(readingNeg, 0))
                        delta = -1;
                    else if (readingNeg > 0 && Mathf.Approximately(readingPlus, 0))
                        delta = 1;

                    float movement = (delta * maxMovementPerSecond * deltaModifier * (config.speed / 100f));
                    lastIncrementalMovement += movement;
                    lastIncrementalMovement = Mathf.Clamp(lastIncrementalMovement, 0, 1);
                }
                break;
            default:
                break;
        }
        // Every mode returns the stored position.
        target = lastIncrementalMovement;
        MovementDriverTarget ret = new MovementDriverTarget(driver, target);
        // cachedPreInputTarget must be a MovementDriverTarget here. The callback fires only on a
        // real change in the target.
        if (onInputCallback != null && !Mathf.Approximately((cachedPreInputTarget as MovementDriverTarget).targetMovement, ret.targetMovement))
            onInputCallback();
        return ret;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration) {
		// This is the driver's time for a move across its whole range, from the minimum target to
		// the maximum. A null result keeps the default rate. controlMap must be set before this
		// call.
		float? maxSpeedInSeconds = controlMap.animatable.GetAnimatableDriver().GetMaximumSpeedOfMoveInSeconds(controlMap.animatable.GetAnimatableDriver().GetMinimumTarget(), controlMap.animatable.GetAnimatableDriver().GetMaximumTarget());
		if (maxSpeedInSeconds.HasValue)
			maxMovementPerSecond = 1.0f / maxSpeedInSeconds.GetValueOrDefault();
		if (configuration != null && configuration as DigitalButtomMovementControlAxis_SerializedConfiguration != null) {
            this.configuration = configuration;
        }
        else {
            // A fresh configuration uses single-button mode, range 0 to 1, neutral 0.5 and speed
            // 100, which is the driver's full rate.
            this.configuration = new DigitalButtomMovementControlAxis_SerializedConfiguration();
            (this.configuration as DigitalButtomMovementControlAxis_SerializedConfiguration).controlType = DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.SingleButtonReturnToNeutral;
            (this.configuration as DigitalButtomMovementControlAxis_SerializedConfiguration).max = 1;
            (this.configuration as DigitalButtomMovementControlAxis_SerializedConfiguration).min = 0;
            (this.configuration as DigitalButtomMovementControlAxis_SerializedConfiguration).neutral = 0.5f;
            (this.configuration as DigitalButtomMovementControlAxis_SerializedConfiguration).speed = 100;
        }
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType() {
        List<LiveInputUtilities.ControlValueType> list = new List<LiveInputUtilities.ControlValueType>();
        list.Add(LiveInputUtilities.ControlValueType.Digital);
        return list;
    }
}
