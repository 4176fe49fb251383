/*
 * Drives a movement target from one or two analog button readings. Each reading goes through a
 * shared processing config whose smoothing is refreshed from the saved configuration on every
 * call. GetTarget maps the readings by control type: directly, scaled into a range, as the
 * difference of two buttons around a neutral point, or as a speed that moves a stored position.
 * CreateOrRestoreConfiguration must run first, since it supplies the configuration and sets the
 * clamp range. The last output is kept between calls, so incremental mode continues from it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnalogButtonMovementControlAxis : AbstractControlAxis
{
    /// <summary>
    /// Movement per second at full button press with speed 100; speed scales it as a percentage.
    /// </summary>
    protected float maxMovementPerSecond = 1.0f; //in units per second
    /// <summary>
    /// Position carried between GetTarget calls. Every mode's output overwrites it, so incremental
    /// mode resumes from the last value produced.
    /// </summary>
    protected float lastIncrementalMovement;

    private InputSystemProcessingConfig configPassThrough = new InputSystemProcessingConfig();

    /// <summary>
    /// Two providers only for the two-button types; GetTarget reads inputProviders[1] only in those
    /// types.
    /// </summary>
    public override int GetNumerOfExpectedBindings()
    {
        var trueConfig = configuration as AnalogButtonMovementControlAxis_SerializedConfiguration;

        if (trueConfig.controlType == AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton ||
            trueConfig.controlType == AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental)
        {
            return 2;
        }
        else
        {
            return 1;
        }
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        float value = 0;
        var trueConfig = configuration as AnalogButtonMovementControlAxis_SerializedConfiguration;
        configPassThrough.smoothingMaster = trueConfig.smoothingMaster;
        float buttonNValue = inputProviders[0].ReadCurrent(configPassThrough);

        switch (trueConfig.controlType)
        {
            case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute:
                // Inversion assumes readings in 0..1, so a reading of 0.3 gives 0.7.
                if (trueConfig.inverted)
                {
                    value = 1.0f - buttonNValue;
                }
                else
                {
                    value = buttonNValue;
                }
                break;
            case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.RangedAbsolute:
                // Mathf.Lerp clamps its factor to 0..1; with minRange 2, maxRange 10 and a reading
                // of 0.25 the value is 4.
                value = Mathf.Lerp(trueConfig.minRange, trueConfig.maxRange, buttonNValue);
                break;
            case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton:
                if (!inputProviders[1].Connected())
                {
                    value = trueConfig.neutralTwoButton;
                }
                else
                {
                    float buttonNMinoneValue = inputProviders[1].ReadCurrent(configPassThrough);
                    // The button pressed harder wins by the difference. With neutral 0.5, maxRange
                    // 1, a second button at 0.8 and a first at 0.2, the difference is 0.6 and the
                    // value is 0.8; equal readings give neutral.
                    if (buttonNMinoneValue > buttonNValue)
                    {
                        //they both go from neutral to different ends, need the diff
                        float diff = buttonNMinoneValue - buttonNValue;
                        value = Mathf.Lerp(trueConfig.neutralTwoButton, trueConfig.maxRange, diff);
                    }
                    else if (buttonNValue > buttonNMinoneValue)
                    {
                        //they both go from neutral to different ends, need the diff
                        float diff = buttonNValue - buttonNMinoneValue;
                        value = Mathf.Lerp(trueConfig.neutralTwoButton, trueConfig.minRange, diff);
                    }
                    else
                    {
                        value = trueConfig.neutralTwoButton;
                    }
                }
                break;
            case AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButtonIncremental:
                if (!inputProviders[1].Connected())
                {
                    // Without a second button the position resets to the middle of the range, and
                    // that value is then stored as the carried position.
                    value = Mathf.Lerp(trueConfig.minRange, trueConfig.maxRange, 0.5f);
                }
                else
                {
                    float buttonNMinoneValue = inputProviders[1].ReadCurrent(configPassThrough);

                    float deltaTime = Time.deltaTime;

                    //direction -1 = left M10, + 1 = right P10
                    float movement = 0;
                    //RangeDirection -1 = left L10, + 1 = right P10
                    if (trueConfig.minRange <= trueConfig.maxRange)
                    {
                        //forward - buttonN has negative value, buttonNminusone has positive
                        movement = (buttonNValue * -1.0f) + buttonNMinoneValue;
                    }
                    else
                    {
                        //backward - buttonNminusOne has negative value, buttonN has positive
                        movement = (buttonNValue) + (buttonNMinoneValue * -1.0f);
                    }
                    // Speed is a percentage: a full press, speed 100 and a 0.02 s frame add 0.02,
                    // so the position crosses one unit in about a second.
                    lastIncrementalMovement += movement * maxMovementPerSecond * deltaTime * (trueConfig.speed / 100.0f);

                    // Mathf.Clamp needs its lower bound first, so the bounds are swapped when the
                    // range runs backward.
                    if (trueConfig.minRange > trueConfig.maxRange)
                    {
                        lastIncrementalMovement = Mathf.Clamp(lastIncrementalMovement, trueConfig.maxRange, trueConfig.minRange);
                    }
                    else
                    {
                        lastIncrementalMovement = Mathf.Clamp(lastIncrementalMovement, trueConfig.minRange, trueConfig.maxRange);
                    }
                    value = lastIncrementalMovement;
                }
                break;
            default:
                value = 0;
                break;
        }

        lastIncrementalMovement = value;

        MovementDriverTarget target = new MovementDriverTarget(driver, value);

        if (onInputCallback != null)
        {
            // The callback fires on every call whose value differs from the snapshot taken in
            // BeginCallbackOnInput, not just the first, until EndSignalOnInput clears it.
            if (!Mathf.Approximately((cachedPreInputTarget as MovementDriverTarget).targetMovement, target.targetMovement))
            {
                onInputCallback.Invoke();
            }
        }

        return target;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        List<LiveInputUtilities.ControlValueType> types = new List<LiveInputUtilities.ControlValueType>();
        types.Add(LiveInputUtilities.ControlValueType.Analog);
        return types;
    }

    /// <summary>
    /// Keeps a configuration of the matching type; otherwise starts from defaults: Absolute, not
    /// inverted, range 0 to 1, neutral 0.5, speed 100 and no smoothing.
    /// </summary>
    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        if(configuration != null && configuration is AnalogButtonMovementControlAxis_SerializedConfiguration)
        {
            this.configuration = configuration;
        }
        else
        {
            this.configuration = new AnalogButtonMovementControlAxis_SerializedConfiguration();
            ((AnalogButtonMovementControlAxis_SerializedConfiguration)this.configuration).controlType = AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.Absolute;
            ((AnalogButtonMovementControlAxis_SerializedConfiguration)this.configuration).inverted = false;
            ((AnalogButtonMovementControlAxis_SerializedConfiguration)this.configuration).maxRange = 1.0f;
            ((AnalogButtonMovementControlAxis_SerializedConfiguration)this.configuration).minRange = 0.0f;
            ((AnalogButtonMovementControlAxis_SerializedConfiguration)this.configuration).neutralTwoButton = 0.5f;
            ((AnalogButtonMovementControlAxis_SerializedConfiguration)this.configuration).speed = 100.0f;
            ((AnalogButtonMovementControlAxis_SerializedConfiguration)this.configuration).smoothingMaster = 0.0f;
        }

        // Set on both paths, so the clamp range is in place before the first read.
        configPassThrough.smoothingClampRange = new Vector2(0.0f, 1.0f);
    }
}
