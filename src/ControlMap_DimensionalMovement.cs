/*
 * Groups one ControlMap_Movement per dimension of a dimensional animatable and presents them as a
 * single map with a flat binding index of two slots per sub-map, so overall index = subMapIndex *
 * 2 + slot. Binding requests, display names and connection checks are translated to the owning
 * sub-map. UpdateAxisState runs after restore, after rebinding and after device changes. It
 * creates a DimensionalMovementWrapperControlAxis once the counted sub-maps are all connected, and
 * it disposes that axis, keeping its serialized configuration, as soon as one is not. Live state,
 * recording start and end, and Dispose are forwarded to every sub-map.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class ControlMap_DimensionalMovement : ILiveControlMap
{
    [JsonIgnore]
    protected DimensionalMovementWrapperControlAxis controlAxis;
    /// <summary>
    /// List position is the dimension number: sub-map i drives dimension i and owns flat binding
    /// indexes 2i and 2i+1.
    /// </summary>
    [JsonProperty]
    public List<ControlMap_Movement> subMaps = new List<ControlMap_Movement>();
    [JsonIgnore]
    private Action remapCachedOnComplete;
    /// <summary>
    /// Holds the wrapper axis's settings while no axis exists, so an axis rebuilt after a reconnect
    /// starts from the same configuration.
    /// </summary>
    [JsonProperty]
    protected ILiveControlAxisSerializedConfiguration controlAxisSerializedConfiguration;



    [JsonProperty]
    protected bool live = true;

    /// <summary>
    /// This ILiveControlAxis will be live any time we've got hardware bound to any input provider
    /// </summary>
    [JsonIgnore]
    public ILiveControlAxis liveControlAxis
    {
        get
        {
            return controlAxis;
        }
    }

    /// <summary>
    /// Every method that reads dimensions casts this to IDimensionalAnimatable, so it must
    /// implement that interface.
    /// </summary>
    [JsonProperty]
    public IAnimatable animatable { get; protected set; }

    public bool DeviceConnected
    {
        get
        {
            // Checks only the first GetNumberOfTotalDimensions sub-maps. For a one-dimension
            // PoseBlend with two total dimensions, i is forced to 1 on the first pass, so sub-map
            // 1 is checked and the loop ends at i = 2.
            for (int i = 0; i < (animatable as IDimensionalAnimatable).GetNumberOfTotalDimensions(); i++)
            {
                if (animatable is PoseBlend && (animatable as PoseBlend).blendDimensions == BlendDimensions.One)
                {
                    //we know we're buffering index 0 but with a 1 dimensional pose blend
                    //so we won't ever actually bind the second to it. So we ignore it in checks like this
                    i = 1;
                }
                if (!subMaps[i].DeviceConnected)
                {
                    return false;
                }
            }
            return true;
        }
    }


    [JsonIgnore]
    public bool Live { get => live; }


    /// <summary>
    /// Sub-maps and the saved axis configuration are cloned, while the animatable is shared by
    /// reference. No live axis is copied; InitAsRestored rebuilds one if the devices are connected.
    /// </summary>
    public ILiveControlMap Clone()
    {
        ControlMap_DimensionalMovement cloned = new ControlMap_DimensionalMovement();
        cloned.animatable = animatable;
        cloned.live = live;

        List<ControlMap_Movement> clonedSubMaps = new List<ControlMap_Movement>();

        foreach (var subMap in subMaps)
        {
            clonedSubMaps.Add(subMap.Clone() as ControlMap_Movement);
        }

        cloned.subMaps = clonedSubMaps;
        if (controlAxisSerializedConfiguration != null)
        {
            cloned.controlAxisSerializedConfiguration = controlAxisSerializedConfiguration.Clone();
        }
        cloned.InitAsRestored();
        return cloned;
    }

    /// <summary>
    /// With completeOnly set, only the dimensions the animatable reports as animatable are
    /// included; otherwise every dimension is. Each sub-map's local slots are mapped to flat
    /// indexes, so local [0, 1] of sub-map 2 become [4, 5].
    /// </summary>
    public virtual List<int> GetAllBindingIndexes(bool completeOnly)
    {
        List<int> animatableIndexes = new List<int>();
        List<int> allTypes = new List<int>();
        if (completeOnly)
        {
            allTypes = (animatable as IDimensionalAnimatable).GetAnimatableDimensionIndexes();
        }
        else
        {
            for (int i = 0; i < (animatable as IDimensionalAnimatable).GetNumberOfTotalDimensions(); i++)
            {
                allTypes.Add(i);
            }
        }
        foreach (var id in allTypes)
        {
            var indexesForType = subMaps[id].GetAllBindingIndexes(completeOnly);
            var overallBindingIndexForType = GetOverallBindingIndexesForSubmap(subMaps[id]);
            foreach (var index in indexesForType)
            {
                animatableIndexes.Add(overallBindingIndexForType[index]);
            }
        }

        return animatableIndexes;
    }

    /// <summary>
    /// The submap must be in subMaps, since its list position fixes the result. The two slots match
    /// ControlMap_Movement.GetMaxNumberOfBindings.
    /// </summary>
    public List<int> GetOverallBindingIndexesForSubmap(ILiveControlMap submap)
    {
        var index = subMaps.IndexOf(submap as ControlMap_Movement);
        List<int> bindingIndexes = new List<int>();
        bindingIndexes.Add((index * 2) + 0);
        bindingIndexes.Add((index * 2) + 1);
        return bindingIndexes;
    }

    public void InitAsNew(IAnimatable animatable)
    {
        for (int i = 0; i < (animatable as IDimensionalAnimatable).GetNumberOfTotalDimensions(); i++)
        {
            var newMap = new ControlMap_Movement();
            newMap.InitAsNew(animatable);
            subMaps.Add(newMap);
        }
        this.animatable = animatable;
    }
    /// <summary>
    /// Flat binding indexes come from list position, so adding, inserting, removing or swapping
    /// sub-maps changes the indexes of every later one. None of these methods refreshes the axis
    /// state.
    /// </summary>
    public ControlMap_Movement AddDimension()
    {
        var newMap = new ControlMap_Movement();
        newMap.InitAsNew(animatable);
        subMaps.Add(newMap);
        return newMap;
    }
    public void RestoreDimension(ControlMap_Movement subMap, int index)
    {
        subMaps.Insert(index, subMap);
    }
    public ControlMap_Movement RemoveDimension(int index)
    {
        var removed = subMaps[index];
        subMaps.RemoveAt(index);
        return removed;
    }
    /// <summary>
    /// The entry is removed before it is inserted, so newIndex refers to positions in the shortened
    /// list.
    /// </summary>
    public void SwapDimension(int oldIndex, int newIndex)
    {
        var removed = subMaps[oldIndex];
        subMaps.RemoveAt(oldIndex);
        subMaps.Insert(newIndex, removed);
    }

    public void InitAsRestored()
    {
        foreach (var subMap in subMaps)
        {
            subMap.InitAsRestored();
        }
        UpdateAxisState();
    }

    public void Dispose()
    {
        foreach (var subMap in subMaps)
        {
            subMap.Dispose();
        }
        // The axis configuration is saved before disposal so that a map restored from this one can
        // rebuild an identical axis.
        if (controlAxis != null)
        {
            controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
            controlAxis.Dispose();
        }
    }

    protected void InstantiateLiveControlAxis()
    {
        controlAxis = new DimensionalMovementWrapperControlAxis();
        // The wrapper gets an empty provider list together with this map, and its configuration is
        // read back at once so the saved field matches the live axis.
        controlAxis.Configure(this, new List<IControlMapInputProvider>(), controlAxisSerializedConfiguration);
        controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
    }


    public void SetLive()
    {
        foreach (ControlMap_Movement subMap in subMaps)
        {
            subMap.SetLive();
        }

        live = true;
    }

    public void SetNotLive()
    {
        foreach (ControlMap_Movement subMap in subMaps)
        {
            subMap.SetNotLive();
        }

        live = false;
    }

    public IAnimatableDriverTarget GetTarget()
    {
        // Until every counted sub-map is connected, the driver's current target is returned
        // unchanged.
        if (DeviceConnected)
        {
            return controlAxis.GetTarget(animatable.GetAnimatableDriver());
        }
        else
        {
            return animatable.GetAnimatableDriver().GetCurrentTarget();
        }
    }


    public void HandleDeviceStateChanged()
    {
        UpdateAxisState();
    }



    private void UpdateAxisState()
    {
        // Sub-maps refresh first so that DeviceConnected reads their current state. The UI event
        // is sent only when the wrapper is created or torn down, not on every call.
        foreach (var subMap in subMaps)
        {
            subMap.UpdateAxisState();
        }

        if (DeviceConnected)
        {
            if (controlAxis == null)
            {
                InstantiateLiveControlAxis();
                EventsManager.Instance.SendEvent(new UIEvent_ControlMapDeviceConnectionStateChanged(this));
            }
        }
        else
        {
            if (controlAxis != null)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ControlMapDeviceConnectionStateChanged(this));
                controlAxisSerializedConfiguration = controlAxis.GetSerializedConfiguration();
                controlAxis.Dispose();
                controlAxis = null;
            }
        }
    }


    public bool BindingConnected(int bindingIndex)
    {
        var subMapAndBindingIndex = BindingIndexToSubmapAndBindingIndex(bindingIndex);
        return subMaps[subMapAndBindingIndex.x].BindingConnected(subMapAndBindingIndex.y);
    }




    /// <summary>
    /// Equals (bindingIndex / 2, bindingIndex % 2) for non-negative input; for example 5 maps to
    /// sub-map 2, slot 1. A negative index gives (0, 0).
    /// </summary>
    private Vector2Int BindingIndexToSubmapAndBindingIndex(int bindingIndex)
    {
        int mapIndex = 0;
        int subBindingIndex = 0;
        for (int index = 0; index < bindingIndex; index++)
        {
            subBindingIndex += 1;
            if (subBindingIndex > 1)
            {
                subBindingIndex = 0;
                mapIndex += 1;
            }
        }
        return new Vector2Int(mapIndex, subBindingIndex);
    }

    public string GetBindingDisplayName(int bindingIndex)
    {
        var subMapAndBindingIndex = BindingIndexToSubmapAndBindingIndex(bindingIndex);
        return subMaps[subMapAndBindingIndex.x].GetBindingDisplayName(subMapAndBindingIndex.y);
    }

    /// <summary>
    /// Input callbacks are wired only when the map is live and a wrapper axis exists.
    /// EndSignalOnInput, by contrast, ignores the live flag.
    /// </summary>
    public void BeginSignalOnInput(Action onInput)
    {
        if (Live)
        {
            if (liveControlAxis != null)
            {
                liveControlAxis.BeginCallbackOnInput(onInput);
            }
        }
    }

    public void EndSignalOnInput()
    {
        if (liveControlAxis != null)
        {
            liveControlAxis.EndSignalOnInput();
        }
    }

    public string GetBindingDimensionName(int bindingIndex)
    {
        var subMapAndBindingIndex = BindingIndexToSubmapAndBindingIndex(bindingIndex);

        // The dimension description is used as given, and the sub-map's slot name is appended
        // after a space only when it is non-empty.
        var dimName = (animatable as IDimensionalAnimatable).GetDimensionDescription(subMapAndBindingIndex.x);

        var subMapName = subMaps[subMapAndBindingIndex.x].GetBindingDimensionName(subMapAndBindingIndex.y);
        if (subMapName != "")
        {
            subMapName = " " + subMapName;
        }

        return dimName + subMapName;
    }

    public List<LiveInputUtilities.ControlValueType> GetExclusiveControlTypesForRebindIfAny(int bindingIndex)
    {
        var subMapAndBindingIndex = BindingIndexToSubmapAndBindingIndex(bindingIndex);
        return subMaps[subMapAndBindingIndex.x].GetExclusiveControlTypesForRebindIfAny(subMapAndBindingIndex.y);
    }

    public void RecieveInputProvider(IControlMapInputProvider inputProvider, int bindingIndex)
    {
        if (animatable is PoseBlend && (animatable as PoseBlend).blendDimensions == BlendDimensions.One)
        {
            //we know we're buffering index 0 but with a 1 dimensional pose blend
            //so we won't ever actually bind the second to it. 
            if (bindingIndex == 0 || bindingIndex == 1)
            {
                //convert 0,1 binding indexes to 2,3, as 0,1 are the null / half reserve for that with one Dimension
                bindingIndex += 2;
            }
        }
        var subMapAndBindingIndex = BindingIndexToSubmapAndBindingIndex(bindingIndex);
        subMaps[subMapAndBindingIndex.x].RecieveInputProvider(inputProvider, subMapAndBindingIndex.y);
        // Refreshing here lets the wrapper axis appear or disappear right after a binding
        // completes or drops the last missing device.
        UpdateAxisState();
    }

    public IControlMapInputProvider GetInputProviderAtBindingIndex(int bindingIndex)
    {
        var subMapAndBindingIndex = BindingIndexToSubmapAndBindingIndex(bindingIndex);
        return subMaps[subMapAndBindingIndex.x].GetInputProviderAtBindingIndex(subMapAndBindingIndex.y);
    }

    public bool BoundToMediaEffector(BotMediaEffector effector)
    {
        foreach (var subMap in subMaps)
        {
            if (subMap.BoundToMediaEffector(effector))
            {
                return true;
            }
        }
        return false;
    }

    public void InitializeForRecordingWillBegin(float? expectedRecordingTime)
    {
        foreach (var subMap in subMaps)
        {
            subMap.InitializeForRecordingWillBegin(expectedRecordingTime);
        }
    }

    public void FinalizeAtRecordingEnd()
    {
        foreach (var subMap in subMaps)
        {
            subMap.FinalizeAtRecordingEnd();
        }
    }
}
