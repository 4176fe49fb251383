using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

/// <summary>
/// Base of the single-axis maps (movement, on/off, trigger): one input provider per binding,
/// padded with ControlMapInputProvider_Unset, and an axis built from binding 0's value type while
/// that binding's device is connected.
/// </summary>
public abstract class AbstractControlMap : ILiveControlMap
{
    /// <summary>
    /// Indexed by binding, and padded to GetMaxNumberOfBindings with ControlMapInputProvider_Unset.
    /// </summary>
    [JsonProperty]
    protected List<IControlMapInputProvider> inputProviders = new List<IControlMapInputProvider>();
    [JsonProperty]
    protected ILiveControlAxisSerializedConfiguration controlAxisSerializedConfiguration;
    [JsonProperty]
    protected bool live = true;
    [JsonIgnore]
    protected AbstractControlAxis controlAxis;

    [JsonProperty]
    public IAnimatable animatable { get; protected set; }

    [JsonIgnore]
    public ILiveControlAxis liveControlAxis
    {
        get
        {
            return controlAxis;
        }
    }

    [JsonIgnore]
    public bool Live { get => live; }

    /// <summary>
    /// The axis is built from binding 0, so binding 0's device decides.
    /// </summary>
    [JsonIgnore]
    public virtual bool DeviceConnected
    {
        get
        {
            // An empty provider list counts as disconnected.
            return inputProviders.Count > 0 && inputProviders[0].Connected();
        }
    }

    public abstract int GetMaxNumberOfBindings();
    public abstract List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex);
    protected abstract AbstractControlMap MakeNewInstance();
    protected abstract void InstantiateLiveControlAxis();

    public virtual ILiveControlMap Clone()
    {
        AbstractControlMap cloned = MakeNewInstance();
        cloned.animatable = animatable;
        cloned.live = live;
        foreach (var provider in inputProviders)
        {
            cloned.inputProviders.Add(provider.Clone());
        }
        if (controlAxisSerializedConfiguration != null)
        {
            cloned.controlAxisSerializedConfiguration = controlAxisSerializedConfiguration.Clone();
        }
        // The clone builds its own axis only if its own binding 0 is connected. Its providers are
        // then enabled or disabled to match live.
        cloned.UpdateAxisState();
        cloned.EnableProviders(cloned.live);
        return cloned;
    }

    public virtual void InitAsNew(IAnimatable animatable)
    {
        this.animatable = animatable;
        // A new map only pads its providers; no axis is built here.
        PadProviders();
    }

    /// <summary>
    /// Rebuilds the providers loaded from saved data, then the axis if the device is present.
    /// </summary>
    public virtual void InitAsRestored()
    {
        foreach (var provider in inputProviders)
        {
            // Only the providers loaded from saved data are restored; the padding added next is
            // fresh Unset providers.
            provider.Restore();
        }
        PadProviders();
        UpdateAxisState();
        EnableProviders(live);
    }

    public virtual void Dispose()
    {
        if (controlAxis != null)
        {
            // The axis's settings are kept before it is disposed, so a rebuilt axis and
            // GetBindingDimensionName can still use them.
            controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
            controlAxis.Dispose();
            controlAxis = null;
        }
        foreach (var provider in inputProviders)
        {
            provider.Dispose();
        }
    }

    public IAnimatableDriverTarget GetTarget()
    {
        // With no axis or no device, the driver's current target is returned unchanged.
        if (controlAxis != null && DeviceConnected)
        {
            return controlAxis.GetTarget(animatable.GetAnimatableDriver());
        }
        return animatable.GetAnimatableDriver().GetCurrentTarget();
    }

    /// <summary>
    /// The bindings the axis (or, without one, its saved settings) expects; completeOnly keeps the
    /// connected ones.
    /// </summary>
    public virtual List<int> GetAllBindingIndexes(bool completeOnly)
    {
        // Count comes from the axis, else from the saved settings, else 1. Each index below it is
        // read from inputProviders, so count must not exceed the padded list.
        int count = controlAxis != null ? controlAxis.GetNumerOfExpectedBindings()
            : controlAxisSerializedConfiguration != null ? controlAxisSerializedConfiguration.GetNumberOfDisconnectedBindings() : 1;
        List<int> indexes = new List<int>();
        for (int i = 0; i < count; i++)
        {
            if (!completeOnly || inputProviders[i].Connected())
            {
                indexes.Add(i);
            }
        }
        return indexes;
    }

    public virtual string GetBindingDimensionName(int bindingIndex)
    {
        // Without saved settings, the name is the empty string.
        return controlAxisSerializedConfiguration == null ? "" : controlAxisSerializedConfiguration.GetBindingDescription(bindingIndex);
    }

    public virtual string GetBindingDisplayName(int bindingIndex)
    {
        return inputProviders[bindingIndex].GetDisplayName();
    }

    public void HandleDeviceStateChanged()
    {
        UpdateAxisState();
    }

    public virtual void SetLive()
    {
        live = true;
        EnableProviders(true);
    }

    public virtual void SetNotLive()
    {
        live = false;
        EnableProviders(false);
    }

    public virtual bool BindingConnected(int bindingIndex)
    {
        return inputProviders[bindingIndex].Connected();
    }

    public void BeginSignalOnInput(Action onInput)
    {
        // Input is only signalled while the map is live.
        if (Live && controlAxis != null)
        {
            controlAxis.BeginCallbackOnInput(onInput);
        }
    }

    public void EndSignalOnInput()
    {
        if (controlAxis != null)
        {
            controlAxis.EndSignalOnInput();
        }
    }

    /// <summary>
    /// A new provider at binding 0 may be of another value type, so the axis is rebuilt (keeping
    /// the settings it can use).
    /// </summary>
    public virtual void RecieveInputProvider(IControlMapInputProvider inputProvider, int bindingIndex)
    {
        // When the same provider is handed in again, it is not disposed; it is only re-enabled
        // below.
        if (inputProviders[bindingIndex] != inputProvider)
        {
            inputProviders[bindingIndex].Dispose();
            inputProviders[bindingIndex] = inputProvider;
        }
        if (bindingIndex == 0 && controlAxis != null)
        {
            controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
            controlAxis.Dispose();
            controlAxis = null;
        }
        // Applies the live state to the new provider as well.
        EnableProviders(live);
        UpdateAxisState();
    }

    public virtual IControlMapInputProvider GetInputProviderAtBindingIndex(int bindingIndex)
    {
        return inputProviders[bindingIndex];
    }

    public bool BoundToMediaEffector(BotMediaEffector effector)
    {
        return inputProviders.Exists(provider => provider is ControlMapInputProvider_Audio audio && audio.mediaEffector == effector);
    }

    public void InitializeForRecordingWillBegin(float? expectedRecordingTime)
    {
        foreach (var provider in inputProviders)
        {
            provider.InitializeForRecordingWillBegin(expectedRecordingTime);
        }
    }

    public void FinalizeAtRecordingEnd()
    {
        foreach (var provider in inputProviders)
        {
            provider.FinalizeAtRecordingEnd();
        }
    }

    /// <summary>
    /// Builds the axis when binding 0's device is connected and drops it (keeping its settings)
    /// when it is not; the connection-changed event is sent on each change.
    /// </summary>
    public void UpdateAxisState()
    {
        if (DeviceConnected)
        {
            // The event is sent only when the axis is built or dropped, not on every call.
            if (controlAxis == null)
            {
                InstantiateLiveControlAxis();
                EventsManager.Instance.SendEvent(new UIEvent_ControlMapDeviceConnectionStateChanged(this));
            }
        }
        else if (controlAxis != null)
        {
            controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
            controlAxis.Dispose();
            controlAxis = null;
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapDeviceConnectionStateChanged(this));
        }
    }

    private void PadProviders()
    {
        // Padding only grows the list; a list already longer than the maximum is left as is.
        while (inputProviders.Count < GetMaxNumberOfBindings())
        {
            inputProviders.Add(new ControlMapInputProvider_Unset());
        }
    }

    private void EnableProviders(bool enable)
    {
        foreach (var provider in inputProviders)
        {
            if (enable)
            {
                provider.Enable();
            }
            else
            {
                provider.Disable();
            }
        }
    }
}
