/*
 * Base for control axes that turn bound input providers into an animatable driver target.
 * Configure stores the map and providers, then hands the saved configuration to the subclass, and
 * GetTarget builds the target. Between BeginCallbackOnInput and EndSignalOnInput, the subclasses
 * shown compare each new target with a snapshot taken at the start and invoke the callback when it
 * differs.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractControlAxis : ILiveControlAxis
{
    public List<IControlMapInputProvider> inputProviders;
    public ILiveControlAxisSerializedConfiguration configuration;

    protected ILiveControlMap controlMap;
    protected System.Action onInputCallback;
    protected IAnimatableDriverTarget cachedPreInputTarget;

    public void Dispose()
    {
        
    }

    public ILiveControlAxisSerializedConfiguration GetSerializedConfiguration()
    {
        return configuration;
    }

    public abstract void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration);

    public virtual void Configure(ILiveControlMap controlMap, List<IControlMapInputProvider> inputProviders, ILiveControlAxisSerializedConfiguration configuration)
    {
        this.controlMap = controlMap;
        this.inputProviders = inputProviders;

        CreateOrRestoreConfiguration(configuration);
    }

    public virtual void BeginCallbackOnInput(System.Action onInput)
    {
        // Cleared before the snapshot is taken, so the GetTarget call below runs without invoking
        // any callback.
        onInputCallback = null;
        cachedPreInputTarget = GetTarget(null);
        onInputCallback = onInput;
    }
    public void EndSignalOnInput()
    {
        onInputCallback = null;
        cachedPreInputTarget = null;
    }

    public abstract IAnimatableDriverTarget GetTarget(IAnimatableDriver driver);

    public abstract int GetNumerOfExpectedBindings();

    public abstract List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType();
}
