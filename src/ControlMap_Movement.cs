/*
 * Two-binding movement map. It picks the movement axis class from the value type of the first
 * input provider, and it limits what a second binding may accept to the types the existing axis
 * reports. The chosen axis is configured from the saved configuration, which is then read back so
 * the field matches the new axis.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ControlMap_Movement : AbstractControlMap
{
    public override int GetMaxNumberOfBindings()
    {
        return 2;
    }

    public override List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex)
    {
        // Slot 0 accepts any control type, while slot 1 is limited to the types the current axis
        // reports.
        if (bindingIndex > 0)
        {
            return controlAxis.GetControlAxisControlValueType();
        }
        return null;
    }

    protected override AbstractControlMap MakeNewInstance()
    {
        return new ControlMap_Movement();
    }

    protected override void InstantiateLiveControlAxis()
    {
        // Only provider 0 decides the axis class. Invalid or any other value type throws
        // NotImplementedException, for example when provider 0 is unset.
        switch (inputProviders[0].GetControlValueType())
        {
            case LiveInputUtilities.ControlValueType.SignedAnalog:
                controlAxis = new StickMovementControlAxis();
                break;
            case LiveInputUtilities.ControlValueType.Analog:
                controlAxis = new AnalogButtonMovementControlAxis();
                break;
            case LiveInputUtilities.ControlValueType.Digital:
                controlAxis = new DigitalButtonMovementControlAxis();
                break;
            case LiveInputUtilities.ControlValueType.Audio:
                controlAxis = new AudioMovementControlAxis();
                break;
            case LiveInputUtilities.ControlValueType.SignedDigital:
                controlAxis = new SignedDigitalMovementControlAxis();
                break;
            default:
                throw new NotImplementedException();
        }
        if (controlAxis != null)
        {
            controlAxis.Configure(this, inputProviders, controlAxisSerializedConfiguration);
            controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
        }
    }
}
