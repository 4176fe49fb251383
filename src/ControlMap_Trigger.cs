/*
 * Single-binding trigger map. Analog and signed analog inputs share one analog trigger axis class,
 * digital and signed digital share one digital class, and audio has its own; any other value type
 * throws. Its one binding accepts any control type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ControlMap_Trigger : AbstractControlMap
{
    public override int GetMaxNumberOfBindings()
    {
        return 1;
    }
    public override List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex)
    {
        return null;
    }
    protected override AbstractControlMap MakeNewInstance()
    {
        return new ControlMap_Trigger();
    }

    protected override void InstantiateLiveControlAxis()
    {
        switch (inputProviders[0].GetControlValueType())
        {
            case LiveInputUtilities.ControlValueType.Analog:
            case LiveInputUtilities.ControlValueType.SignedAnalog:
                controlAxis = new AnalogButtonTriggerControlAxis();
                break;
            case LiveInputUtilities.ControlValueType.Digital:
            case LiveInputUtilities.ControlValueType.SignedDigital:
                controlAxis = new DigitalButtonTriggerControlAxis();
                break;
            case LiveInputUtilities.ControlValueType.Audio:
                controlAxis = new AudioTriggerControlAxis();
                break;
            default:
                throw new NotImplementedException();
        }
        if (controlAxis != null)
        {
            // The configuration is read back after Configure so the saved field always reflects
            // the axis now in use.
            controlAxis.Configure(this, inputProviders, controlAxisSerializedConfiguration);
            controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
        }
    }
}
