/*
 * A control axis that a control map configures with input providers and a serialized
 * configuration. It turns input into a driver target, reports expected bindings and value types,
 * and can call back on input. Its serialized configuration can be cloned and reports disconnected
 * bindings and binding descriptions.
 */
using System;
using System.Collections.Generic;

public interface ILiveControlAxis
{
    //if target is anytype of pure error, bad, etc, default target on driver (eg, 0) is returned
    IAnimatableDriverTarget GetTarget(IAnimatableDriver driver); 

    void Configure(ILiveControlMap controlMap, List<IControlMapInputProvider> inputProviders, ILiveControlAxisSerializedConfiguration configuration);
    void Dispose();
    ILiveControlAxisSerializedConfiguration GetSerializedConfiguration();

    int GetNumerOfExpectedBindings();
    List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType();
    void BeginCallbackOnInput(Action onInput);
    void EndSignalOnInput();
}
public interface ILiveControlAxisSerializedConfiguration
{
    ILiveControlAxisSerializedConfiguration Clone();
    int GetNumberOfDisconnectedBindings();
    string GetBindingDescription(int binding);
}
