/*
 * Binds an animatable to a live control axis and its input providers. A map is initialized as new
 * or restored, disposed, switched live or not live, and queried for bindings, their names and
 * connection state. It receives input providers per binding index, can signal on input, and is
 * prepared and finalized around recordings.
 */
using System;
using System.Collections.Generic;

public interface ILiveControlMap
{
    IAnimatable animatable { get; }
    ILiveControlAxis liveControlAxis { get; }
    ILiveControlMap Clone();
    IAnimatableDriverTarget GetTarget();

    bool DeviceConnected { get; }

    void InitAsNew(IAnimatable animatable);
    void InitAsRestored();
    void Dispose();

    List<int> GetAllBindingIndexes(bool completeOnly);
    string GetBindingDimensionName(int bindingIndex);
    string GetBindingDisplayName(int bindingIndex);

    void HandleDeviceStateChanged();

    bool Live { get; }
    void SetLive();
    void SetNotLive();

    bool BindingConnected(int bindingIndex);
    void BeginSignalOnInput(Action onInput);
    void EndSignalOnInput();

    List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex);

    void RecieveInputProvider(IControlMapInputProvider inputProvider, int bindingIndex);
    IControlMapInputProvider GetInputProviderAtBindingIndex(int bindingIndex);
    bool BoundToMediaEffector(BotMediaEffector effector);

    void InitializeForRecordingWillBegin(float? expectedRecordingTime);
    void FinalizeAtRecordingEnd();
}
