using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the project's media effectors, plays the short previews of scrubbing, lends microphone
/// audio to live inputs and exports what a microphone recorded.
/// </summary>
public class MediaManager : MonoBehaviour
{
    #region SingeltonPatter
    private static MediaManager _instance;
    public static MediaManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MediaManager>();
            }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// How long a scrub preview plays, in seconds.
    /// </summary>
    const float scrubPreviewDuration = 0.1f;

    public List<BotMediaEffector> mediaEffectors = new List<BotMediaEffector>();

    /// <summary>
    /// The preview each effector is playing; a new preview of the same effector replaces it.
    /// </summary>
    private Dictionary<BotMediaEffector, Coroutine> scrubPreviews = new Dictionary<BotMediaEffector, Coroutine>();

    public List<BotMediaEffector> GetAllMediaEffectors()
    {
        return mediaEffectors;
    }

    /// <summary>
    /// The effector of a media file; none for no path, as a microphone input has.
    /// </summary>
    public BotMediaEffector GetMediaEffectorForPath(MediaPath path)
    {
        return mediaEffectors.Find(effector => path != null && effector.mediaPath.path == path.path);
    }

    /// <summary>
    /// Plays the media of a target briefly from its time into the keyframe, so scrubbing is heard;
    /// a target with no keyframe plays nothing.
    /// </summary>
    public void PlayScrubPreview(IAnimatableDriverTarget target)
    {
        MediaDriverTarget mediaTarget = target as MediaDriverTarget;
        if (mediaTarget.parentKeyframe == null)
        {
            return;
        }
        BotMediaEffector effector = mediaTarget.GetAnimatableDriver().GetAnimatable() as BotMediaEffector;
        if (scrubPreviews.TryGetValue(effector, out Coroutine running))
        {
            StopCoroutine(running);
        }
        scrubPreviews[effector] = StartCoroutine(ScrubPreview(effector, mediaTarget.timeFromStart));
    }

    private IEnumerator ScrubPreview(BotMediaEffector effector, float timeFromStart)
    {
        effector.SetPlaybackOffsetFromStart(timeFromStart);
        effector.Play();
        yield return new WaitForSeconds(scrubPreviewDuration);
        effector.Pause();
        scrubPreviews.Remove(effector);
    }

    /// <summary>
    /// How long a microphone records when the recording's length is not known, in seconds.
    /// </summary>
    const int defaultMicrophoneRecordingLength = 60;

    /// <summary>
    /// The playing source of each microphone checked out, and the clients holding it.
    /// </summary>
    private Dictionary<string, AudioSource> microphoneSources = new Dictionary<string, AudioSource>();
    private Dictionary<IMicrophoneCheckOutClient, string> microphoneCheckouts = new Dictionary<IMicrophoneCheckOutClient, string>();

    /// <summary>
    /// The audio the last microphone checked out recorded.
    /// </summary>
    private AudioClip recordedAudioClip;

    /// <summary>
    /// Starts the microphone recording (for the expected time, and a second more) on its first
    /// checkout; later clients share its source.
    /// </summary>
    public AudioSource GetAudioSourceForMicrophone(string deviceName, IMicrophoneCheckOutClient client, float? expectedRecordingTime)
    {
        if (!microphoneSources.TryGetValue(deviceName, out AudioSource source))
        {
            source = new GameObject("Microphone " + deviceName).AddComponent<AudioSource>();
            int length = expectedRecordingTime.HasValue ? Mathf.CeilToInt(Mathf.Max(expectedRecordingTime.Value, 0f)) + 1 : defaultMicrophoneRecordingLength;
            source.clip = Microphone.Start(deviceName, false, length, 44100);
            source.Play();
            microphoneSources[deviceName] = source;
            recordedAudioClip = source.clip;
        }
        microphoneCheckouts[client] = deviceName;
        return source;
    }

    /// <summary>
    /// The microphone stops when its last client returns it; its recording is kept for export.
    /// </summary>
    public void ReturnMicrophoneCheckout(IMicrophoneCheckOutClient client)
    {
        if (!microphoneCheckouts.TryGetValue(client, out string deviceName))
        {
            return;
        }
        microphoneCheckouts.Remove(client);
        if (!microphoneCheckouts.ContainsValue(deviceName))
        {
            Microphone.End(deviceName);
            Destroy(microphoneSources[deviceName].gameObject);
            microphoneSources.Remove(deviceName);
        }
    }

    /// <summary>
    /// Writes the first duration seconds of the microphone recording, which began at the clip's
    /// playtime start, to a 16-bit WAV file in the recordings folder.
    /// </summary>
    public void ExportRecordedAudioClip(float start, float duration)
    {
        int frames = Mathf.Min(Mathf.RoundToInt(duration * recordedAudioClip.frequency), recordedAudioClip.samples);
        float[] data = new float[frames * recordedAudioClip.channels];
        recordedAudioClip.GetData(data, 0);
        string folder = Path.Combine(Application.persistentDataPath, "Recordings");
        Directory.CreateDirectory(folder);
        using BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(folder, "Recording at " + start.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "s.wav")));
        int blockAlign = recordedAudioClip.channels * 2;
        writer.Write("RIFF".ToCharArray());
        writer.Write(36 + data.Length * 2);
        writer.Write("WAVEfmt ".ToCharArray());
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)recordedAudioClip.channels);
        writer.Write(recordedAudioClip.frequency);
        writer.Write(recordedAudioClip.frequency * blockAlign);
        writer.Write((short)blockAlign);
        writer.Write((short)16);
        writer.Write("data".ToCharArray());
        writer.Write(data.Length * 2);
        foreach (float sample in data)
        {
            writer.Write((short)Mathf.RoundToInt(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
        }
    }
}
