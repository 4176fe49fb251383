/*
 * Plays or plugs in a generated tone and checks what AudioInputAnalyzer and
 * ControlMapInputProvider_Audio read from it, with and without a filter. It also checks that the
 * microphone stops recording when a track replaces it or a recording ends. The last test runs end
 * to end: a microphone map on a motor in the active scheme records keyframes and a WAV file under
 * persistentDataPath. Each test builds its studio through RunningStudio and disposes it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Audio input: the level of a known tone, and a microphone checked out by an audio input.
/// </summary>
[Collection("Engine")]
public class AudioTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();

    /// <summary>
    /// A mono clip of a 250 Hz sine of amplitude 0.5 at 8000 samples a second.
    /// </summary>
    private static AudioClip Tone(float seconds)
    {
        // Makes one channel at 8000 samples a second, not streamed; 2 seconds gives 16000 samples.
        AudioClip clip = AudioClip.Create("tone", (int)(8000 * seconds), 1, 8000, false);
        float[] data = new float[clip.samples];
        for (int i = 0; i < data.Length; i++)
        {
            // At 250 Hz each cycle spans 8000 / 250 = 32 samples, with peaks of ±0.5.
            data[i] = 0.5f * Mathf.Sin(2 * Mathf.PI * 250 * i / 8000f);
        }
        clip.SetData(data, 0);
        return clip;
    }

    [Fact]
    public void LevelOfAToneIsItsAmplitudeInItsBandTimesGainAboveTheFilter()
    {
        AudioSource source = new GameObject("tone").AddComponent<AudioSource>();
        source.clip = Tone(2f);
        source.Play();
        // Half a second of engine time passes so the source has played samples to analyse.
        EngineLoop.Step(0.5f);
        AudioInputAnalyzer analyzer = new AudioInputAnalyzer();
        AudioInputAnalyzer.AudioInputAnalysisConfig config = new AudioInputAnalyzer.AudioInputAnalysisConfig { gain = 1f, targetBands = new List<int> { 2 } };

        analyzer.Update(source, config);
        // With gain 1 and only band 2 targeted, the final level equals band 2's reading of the 0.5
        // tone, while band 5 stays near zero.
        Assert.Equal(0.5f, analyzer.finalData, 2);
        Assert.Equal(0.5f, analyzer.bandData[2], 2);
        Assert.True(analyzer.bandData[5] < 0.01f);

        config.filter = 0.25f;
        analyzer.Update(source, config);
        // The expected 1/3 equals (0.5 − 0.25) / (1 − 0.25): the band level above the filter,
        // spread over what remains of the range.
        Assert.Equal(1f / 3f, analyzer.finalData, 2);
        config.targetBands = new List<int> { 5 };
        analyzer.Update(source, config);
        // Band 5 holds almost nothing, which lies under the filter and so reads 0.
        Assert.Equal(0f, analyzer.finalData, 2);
    }

    [Fact]
    public void SwitchingFromMicrophoneToATrackReturnsTheMicrophone()
    {
        Microphone.Plug("Mic", Tone(2f));
        ControlMapInputProvider_Audio provider = new ControlMapInputProvider_Audio();
        provider.Initialize();
        provider.RecieveMicrophone("Mic");
        // The microphone records only once recording is about to begin.
        provider.InitializeForRecordingWillBegin(1f);
        Assert.True(Microphone.IsRecording("Mic"));
        EngineLoop.Step(0.5f);
        // Uses the same band and gain as the analyser test, so the microphone's tone reads at its
        // 0.5 amplitude.
        Assert.Equal(0.5f, provider.ReadCurrent(new AudioInputAnalyzer.AudioInputAnalysisConfig { gain = 1f, targetBands = new List<int> { 2 } }), 2);

        provider.RecieveMediaPath(new MediaPath("voice.wav"));
        // Picking a media file releases the microphone.
        Assert.False(Microphone.IsRecording("Mic"));
        Microphone.Unplug("Mic");
    }

    [Fact]
    public void RecordingWithAMicrophoneDrivesTheMotorAndExportsTheAudio()
    {
        EngineLoop.Step(0.02f);
        JalveVio.Bottango.Articulation.Motor motor = new JalveVio.Bottango.Articulation.Motor("Jaw", 9, 1000, 2000, 1000, 1500);
        JalveVio.Bottango.Articulation.PartDepot.Instance.parts.Add(motor);
        Microphone.Plug("Mic", Tone(3f));
        ILiveControlMap map = motor.CreateNewControlMap();
        ControlMapInputProvider_Audio provider = new ControlMapInputProvider_Audio();
        provider.Initialize();
        provider.RecieveMicrophone("Mic");
        map.RecieveInputProvider(provider, 0);
        ControlScheme scheme = ControlSchemeManager.Instance.CreateNewControlScheme();
        scheme.RegisterControlMap(map);
        ControlSchemeManager.Instance.SetActiveControlScheme(scheme);
        JalveVio.Bottango.Articulation.BotAnimationClip clip = new JalveVio.Bottango.Articulation.BotAnimationClip(30, 15);
        JalveVio.Bottango.Articulation.AnimationManager.Instance.SelectAnimationClip(clip);
        // The folder is cleared first, so the file read below can only come from this recording.
        string folder = System.IO.Path.Combine(Application.persistentDataPath, "Recordings");
        if (System.IO.Directory.Exists(folder))
        {
            System.IO.Directory.Delete(folder, true);
        }

        AnimationPlayer player = JalveVio.Bottango.Articulation.AnimationManager.Instance.animationPlayer;
        player.StartRecord();
        // Waits for recording and playback to start before waiting for recording to end.
        RunningStudio.Until(() => player.Recording && player.Playing);
        RunningStudio.Until(() => !player.Recording);

        Assert.NotEmpty(clip.GetAnimationTrackForAnimatable(motor).GetAllKeyframes());
        AudioClip exported = AudioClip.FromWavFile(System.IO.Path.Combine(folder, "Recording at 0s.wav"));
        // The exported take is expected to last between 0.4 and 0.7 seconds, with the microphone
        // no longer recording afterwards.
        Assert.InRange(exported.length, 0.4f, 0.7f);
        Assert.False(Microphone.IsRecording("Mic"));
        Microphone.Unplug("Mic");
    }

    public void Dispose()
    {
        studio.Dispose();
    }
}
