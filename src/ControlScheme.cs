using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A named set of control maps that drive parts live, and how recording with them behaves.
/// </summary>
public class ControlScheme
{
    /// <summary>
    /// When recording takes input: at once, from the first input of any map, or never (a rehearsal
    /// that records nothing).
    /// </summary>
    public enum CaptureBehavior
    {
        Immediate,
        OnFirstInput,
        Rehersal
    }

    /// <summary>
    /// What the parts do outside the record area while recording: play the clip's animation, or
    /// send nothing.
    /// </summary>
    public enum PrePostRecordingBehavior
    {
        PlayAnimation,
        DisableOutputsAndNoAnimation
    }

    public string name;
    public bool lastSelected;
    public CaptureBehavior captureBehavior = CaptureBehavior.Immediate;
    public PrePostRecordingBehavior SchemePrePostRecordingBehavior = PrePostRecordingBehavior.PlayAnimation;

    /// <summary>
    /// Blending in and out mixes the recorded input with the existing animation over blendInFrames
    /// at the start and blendOutFrames at the end.
    /// </summary>
    public bool blendInOut;
    public int blendInFrames = 15;
    public int blendOutFrames = 15;

    [JsonProperty]
    private List<ILiveControlMap> controlMaps = new List<ILiveControlMap>();

    /// <summary>
    /// Whether a map of this scheme took microphone input in the last recording.
    /// </summary>
    private bool audioRecorded;

    public ControlScheme(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// All maps, or with includeNotLive false only the live ones.
    /// </summary>
    public List<ILiveControlMap> GetControlMaps(bool includeNotLive)
    {
        return controlMaps.FindAll(map => includeNotLive || map.Live);
    }

    /// <summary>
    /// Live maps whose part another live map's part obscures.
    /// </summary>
    public List<ILiveControlMap> GetObscuredControlMaps()
    {
        List<ILiveControlMap> liveMaps = GetControlMaps(false);
        List<IAnimatable> animatables = liveMaps.ConvertAll(map => map.animatable);
        return liveMaps.FindAll(map => ObscuredAnimatableUtility.GetAnimatableThatObscuresAnimatable(map.animatable, animatables) != null);
    }

    public void RegisterControlMap(ILiveControlMap map)
    {
        controlMaps.Add(map);
        StudioSaveLoad.SetSaveStateDirty();
    }

    public Vector2Int? GetBlendTime()
    {
        if (!blendInOut)
        {
            return null;
        }
        return new Vector2Int(blendInFrames, blendOutFrames);
    }

    /// <summary>
    /// The copy has its own maps (cloned) and settings, under this one's name with " Copy".
    /// </summary>
    public ControlScheme Clone()
    {
        ControlScheme cloned = (ControlScheme)MemberwiseClone();
        cloned.name = name + " Copy";
        cloned.lastSelected = false;
        cloned.controlMaps = controlMaps.ConvertAll(map => map.Clone());
        return cloned;
    }

    /// <summary>
    /// Rebuilds the maps read from saved data.
    /// </summary>
    public void InitAsRestored()
    {
        foreach (var map in controlMaps)
        {
            map.InitAsRestored();
        }
    }

    public void HandleDeviceStateChange()
    {
        foreach (var map in controlMaps)
        {
            map.HandleDeviceStateChanged();
        }
    }

    public void InitializeForRecordingWillBegin(float? expectedRecordingTime)
    {
        audioRecorded = false;
        foreach (var map in GetControlMaps(false))
        {
            map.InitializeForRecordingWillBegin(expectedRecordingTime);
            foreach (int index in map.GetAllBindingIndexes(true))
            {
                if (map.GetInputProviderAtBindingIndex(index) is ControlMapInputProvider_Audio audio && audio.useMicrophone)
                {
                    audioRecorded = true;
                }
            }
        }
    }

    public void FinalizeAtRecordingEnd()
    {
        foreach (var map in GetControlMaps(false))
        {
            map.FinalizeAtRecordingEnd();
        }
    }

    public bool AudioWasRecorded()
    {
        return audioRecorded;
    }
}
