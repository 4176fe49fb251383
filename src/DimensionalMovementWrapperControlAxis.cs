/*
 * Joins the movement sub maps of a dimensional control map into one control axis. Configure stores
 * the map and its configuration. GetTarget then gathers each sub map's target, in sub map order,
 * into one DimensionalMovementDriverTarget. Input signalling is started and stopped on every sub
 * map together.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The axis of a dimensional map: collects the targets of its movement sub maps, one per
/// dimension, into one DimensionalMovementDriverTarget.
/// </summary>
public class DimensionalMovementWrapperControlAxis : ILiveControlAxis
{
    /// <summary>
    /// Configure must run before any other member, since they all walk this map's subMaps.
    /// </summary>
    private ControlMap_DimensionalMovement controlMap;
    private ILiveControlAxisSerializedConfiguration configuration;

    public virtual void Configure(ILiveControlMap controlMap, List<IControlMapInputProvider> inputProviders, ILiveControlAxisSerializedConfiguration configuration)
    {
        this.controlMap = controlMap as ControlMap_DimensionalMovement;
        this.configuration = configuration;
    }

    public virtual IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        List<MovementDriverTarget> targets = new List<MovementDriverTarget>();
        foreach (var subMap in controlMap.subMaps)
        {
            // A sub map whose target is not a MovementDriverTarget adds null. The list keeps sub
            // map order, so its index matches the dimension index.
            targets.Add(subMap.GetTarget() as MovementDriverTarget);
        }
        return new DimensionalMovementDriverTarget(driver, targets);
    }

    public virtual void Dispose()
    {
        EndSignalOnInput();
    }

    public virtual ILiveControlAxisSerializedConfiguration GetSerializedConfiguration()
    {
        return configuration;
    }

    public int GetNumerOfExpectedBindings()
    {
        // Two bindings per sub map. For example, three sub maps for red, green and blue expect 6.
        return controlMap.subMaps.Count * 2;
    }

    public List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        // Callers get null here, not an empty list.
        return null;
    }

    /// <summary>
    /// Input on any sub map counts.
    /// </summary>
    public void BeginCallbackOnInput(Action onInput)
    {
        foreach (var subMap in controlMap.subMaps)
        {
            subMap.BeginSignalOnInput(onInput);
        }
    }

    public void EndSignalOnInput()
    {
        foreach (var subMap in controlMap.subMaps)
        {
            subMap.EndSignalOnInput();
        }
    }
}
