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
        AudioClip clip = AudioClip.Create("tone", (int)(8000 * seconds), 1, 8000, false);
        float[] data = new float[clip.samples];
        for (int i = 0; i < data.Length; i++)
        {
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
        EngineLoop.Step(0.5f);
        AudioInputAnalyzer analyzer = new AudioInputAnalyzer();
        AudioInputAnalyzer.AudioInputAnalysisConfig config = new AudioInputAnalyzer.AudioInputAnalysisConfig { gain = 1f, targetBands = new List<int> { 2 } };

        analyzer.Update(source, config);
        Assert.Equal(0.5f, analyzer.finalData, 2);
        Assert.Equal(0.5f, analyzer.bandData[2], 2);
        Assert.True(analyzer.bandData[5] < 0.01f);

        config.filter = 0.25f;
        analyzer.Update(source, config);
        Assert.Equal(1f / 3f, analyzer.finalData, 2);
        config.targetBands = new List<int> { 5 };
        analyzer.Update(source, config);
        Assert.Equal(0f, analyzer.finalData, 2);
    }

    [Fact]
    public void SwitchingFromMicrophoneToATrackReturnsTheMicrophone()
    {
        Microphone.Plug("Mic", Tone(2f));
        ControlMapInputProvider_Audio provider = new ControlMapInputProvider_Audio();
        provider.Initialize();
        provider.RecieveMicrophone("Mic");
        provider.InitializeForRecordingWillBegin(1f);
        Assert.True(Microphone.IsRecording("Mic"));
        EngineLoop.Step(0.5f);
        Assert.Equal(0.5f, provider.ReadCurrent(new AudioInputAnalyzer.AudioInputAnalysisConfig { gain = 1f, targetBands = new List<int> { 2 } }), 2);

        provider.RecieveMediaPath(new MediaPath("voice.wav"));
        Assert.False(Microphone.IsRecording("Mic"));
        Microphone.Unplug("Mic");
    }

    public void Dispose()
    {
        studio.Dispose();
    }
}
