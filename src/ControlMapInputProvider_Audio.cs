/*
 * Supplies a live control value from audio, taken either from a named microphone or from the
 * AudioSource of a media effector found by its media path. Only mediaPath, microphoneDeviceName
 * and useMicrophone are serialized, and Restore (also called by Clone) rebuilds the effector
 * lookup and a fresh analyzer from them. RecieveMediaPath and RecieveMicrophone switch between the
 * two sources; each first returns any microphone checkout and clears the other source's fields.
 * Microphone audio exists only between InitializeForRecordingWillBegin, which checks an
 * AudioSource out of MediaManager, and FinalizeAtRecordingEnd, which returns it. Outside that
 * window a microphone read returns 0.
 */
using Newtonsoft.Json;
using JalveVio.Bottango;
using JalveVio.Core.Events;
using UnityEngine;

public class ControlMapInputProvider_Audio : IControlMapInputProvider, IMicrophoneCheckOutClient
{
    public static readonly Vector2 rampRangeMin = new Vector2(0.05f, 0.2f);
    public static readonly Vector2 rampRangeMax = new Vector2(1.5f, 5f);
    public static readonly Vector2 rampChangeRate = new Vector2(3f, 70f);


    [JsonProperty]
    private MediaPath mediaPath = null;
    [JsonProperty]
    public string microphoneDeviceName = null;
    [JsonProperty]
    public bool useMicrophone = false;

    [JsonIgnore]
    public BotMediaEffector mediaEffector = null;
    [JsonIgnore]
    private AudioInputAnalyzer audioInputAnalyzer = null;
    [JsonIgnore]
    private AudioSource checkedOutMicAudioSource = null;

    public IControlMapInputProvider Clone()
    {
        ControlMapInputProvider_Audio newAudio = new ControlMapInputProvider_Audio();
        newAudio.mediaPath = mediaPath;
        newAudio.microphoneDeviceName = microphoneDeviceName;
        newAudio.useMicrophone = useMicrophone;
        newAudio.Restore();
        return newAudio;
    }
    /// <summary>
    /// In microphone mode the stored name must be non-empty and exactly equal one of
    /// Microphone.devices. In track mode it is enough that an effector was resolved.
    /// </summary>
    public bool Connected()
    {
        if (useMicrophone)
        {
            if (microphoneDeviceName != null && microphoneDeviceName != System.String.Empty)
            {
                foreach (var device in Microphone.devices)
                {
                    if (device == microphoneDeviceName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        else
        {
            return mediaEffector != null;
        }
    }

    public void Disable()
    {
        return;
    }

    public void Dispose()
    {
        return;
    }

    public void Enable()
    {
        return;
    }

    public string GetDisplayName()
    {
        if (useMicrophone)
        {
            return "Microphone: " + microphoneDeviceName;
        }
        else
        {
            // Track mode takes the name from the effector's own media path rather than from the
            // stored mediaPath field.
            return "Audio Track: " + mediaEffector.mediaPath.GetName(true);
        }
    }

    public void Initialize()
    {

        audioInputAnalyzer = new AudioInputAnalyzer();
    }

    /// <summary>
    /// Without a processing config the analyzer is not updated, so the last finalData is returned
    /// again. A config of another type becomes null through the `as` cast before it reaches Update.
    /// </summary>
    public float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null)
    {
        if (!Connected())
        {
            return 0f;
        }

        if (processingConfig != null)
        {
            if (useMicrophone)
            {
                // A microphone that is connected but not checked out, for example before recording
                // begins, reads as 0.
                if (checkedOutMicAudioSource == null)
                {
                    return 0f;
                }

                audioInputAnalyzer.Update(checkedOutMicAudioSource, processingConfig as AudioInputAnalyzer.AudioInputAnalysisConfig);
            }
            else
            {
                audioInputAnalyzer.Update(mediaEffector.GetAudioSource(), processingConfig as AudioInputAnalyzer.AudioInputAnalysisConfig);
            }
        }

        return audioInputAnalyzer.finalData;
    }

    /// <summary>
    /// Returns the bands from the most recent analyzer Update, or whatever a fresh analyzer holds
    /// if none has run.
    /// </summary>
    public float[] ReadCurrentBandData()
    {
        return audioInputAnalyzer.bandData;
    }

    /// <summary>
    /// Needs MediaManager.Instance to exist. The microphone checkout is not restored here; it is
    /// only taken again at the next recording start.
    /// </summary>
    public void Restore()
    {
        mediaEffector = MediaManager.Instance.GetMediaEffectorForPath(mediaPath);
        audioInputAnalyzer = new AudioInputAnalyzer();
    }

    public void RecieveMediaPath(MediaPath mediaPath)
    {
        // The checkout is returned first so MediaManager no longer holds this object as a
        // microphone client once it switches to a track.
        if (checkedOutMicAudioSource != null)
        {
            MediaManager.Instance.ReturnMicrophoneCheckout(this);
            checkedOutMicAudioSource = null;
        }
        mediaEffector = MediaManager.Instance.GetMediaEffectorForPath(mediaPath);
        this.mediaPath = mediaPath;
        useMicrophone = false;
        microphoneDeviceName = null;
    }

    public void RecieveMicrophone(string microphone)
    {
        if (checkedOutMicAudioSource != null)
        {
            MediaManager.Instance.ReturnMicrophoneCheckout(this);
            checkedOutMicAudioSource = null;
        }
        useMicrophone = true;
        microphoneDeviceName = microphone;
        mediaEffector = null;
        mediaPath = null;
    }

    /// <summary>
    /// Track mode needs no preparation. The expected recording time is passed on unchanged to
    /// MediaManager for the microphone checkout.
    /// </summary>
    public void InitializeForRecordingWillBegin(float? expectedRecordingTime)
    {
        if (useMicrophone)
        {
            checkedOutMicAudioSource = MediaManager.Instance.GetAudioSourceForMicrophone(microphoneDeviceName, this, expectedRecordingTime);
        }
    }

    public void FinalizeAtRecordingEnd()
    {
        if (useMicrophone)
        {
            MediaManager.Instance.ReturnMicrophoneCheckout(this);
            checkedOutMicAudioSource = null;
        }
    }

    public LiveInputUtilities.ControlValueType GetControlValueType()
    {
        return LiveInputUtilities.ControlValueType.Audio;
    }
}
