/*
 * Turns one analog button reading into an on/off target, either held while above the threshold or
 * toggled on each press. Toggle mode keeps its state and a press latch between GetTarget calls.
 * The processing config gets its clamp range in CreateOrRestoreConfiguration and its smoothing
 * from the configuration on each read.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnalogButtonOnOffControlAxis : AbstractControlAxis
{
    
    /// <summary>
    /// Toggle output carried between calls; Hold mode leaves it untouched.
    /// </summary>
    private bool lastOn;
    /// <summary>
    /// Latch set when the reading crosses the threshold, so a held button flips the output only
    /// once.
    /// </summary>
    private bool pressed;

    private InputSystemProcessingConfig configPassThrough = new InputSystemProcessingConfig();

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        configPassThrough.smoothingMaster = (configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration).smoothingMaster;
        float buttonNValue = inputProviders[0].ReadCurrent(configPassThrough);
        OnOffDriverTarget target = null;

        switch ((configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration).controlType)
        {
            case AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold:
                if ((configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration).inverted)
                {
                    // A reading exactly at the threshold counts as released, giving on when
                    // inverted and off otherwise.
                    if (buttonNValue > (configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration).threshold)
                    {
                        target = new OnOffDriverTarget(driver, false);
                    }
                    else
                    {
                        target = new OnOffDriverTarget(driver, true);
                    }
                }
                else
                {
                    if (buttonNValue > (configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration).threshold)
                    {
                        target = new OnOffDriverTarget(driver, true);
                    }
                    else
                    {
                        target = new OnOffDriverTarget(driver, false);
                    }
                }
                break;
            case AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Toggle:
                
                // With threshold 0.5, readings 0.6, 0.7, 0.3 and 0.8 give on, on, on, off, because
                // the latch blocks a second flip until a reading drops below the threshold.
                if (buttonNValue > (configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration).threshold)
                {
                    if(!pressed)
                    {
                        lastOn = !lastOn;
                        pressed = true;
                    }
                }
                else if(buttonNValue < (configuration as AnalogButtonOnOffControlAxis_SerializedConfiguration).threshold)
                {
                    // Only a reading strictly below the threshold releases the latch; one equal to
                    // it leaves the latch as it was. Inverted is not applied in this mode.
                    pressed = false;
                }

                target = new OnOffDriverTarget(driver, lastOn);
                break;
        }

        // Any control type without a case yields off.
        if(target == null)
        {
            target = new OnOffDriverTarget(driver, false);
        }

        if (onInputCallback != null)
        {
            // Fires on every call whose state differs from the snapshot, until EndSignalOnInput
            // clears the callback.
            if (target.on != (cachedPreInputTarget as OnOffDriverTarget).on)
            {
                onInputCallback.Invoke();
            }
        }

        return target;
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        if(configuration != null && configuration is AnalogButtonOnOffControlAxis_SerializedConfiguration)
        {
            this.configuration = configuration;
        }
        else
        {
            // Defaults: Hold, not inverted, threshold 0.5, no smoothing.
            this.configuration = new AnalogButtonOnOffControlAxis_SerializedConfiguration();

            ((AnalogButtonOnOffControlAxis_SerializedConfiguration)this.configuration).inverted = false;
            ((AnalogButtonOnOffControlAxis_SerializedConfiguration)this.configuration).threshold = 0.5f;
            ((AnalogButtonOnOffControlAxis_SerializedConfiguration)this.configuration).controlType = AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold;
            ((AnalogButtonOnOffControlAxis_SerializedConfiguration)this.configuration).smoothingMaster = 0;
        }
        configPassThrough.smoothingClampRange = new Vector2(0.0f, 1.0f);
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        List<LiveInputUtilities.ControlValueType> types = new List<LiveInputUtilities.ControlValueType>();
        types.Add(LiveInputUtilities.ControlValueType.Analog);
        return types;
    }
}
