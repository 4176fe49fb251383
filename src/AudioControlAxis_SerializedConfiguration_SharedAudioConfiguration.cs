/*
 * Holds the audio analysis settings shared by the audio movement, on/off and trigger axes, and
 * copies them into the analyzer's config object before each read. Clone and
 * WriteToConfigPassThrough each build a new band list instead of sharing the stored one, so later
 * edits on one side do not reach the other.
 */
using System.Collections.Generic;

public class AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration {
    public float gain;
    public float filter;
    public float smoothingMaster;
    public List<int> frequencyBands;
    public AudioInputAnalyzer.AudioInputAnalysisConfig.Channels channels;
    public AudioInputAnalyzer.AudioInputAnalysisConfig.SamplingStrategy samplingStrategy;


    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration Clone() {
        AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration clone = new AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration();
        clone.gain = gain;
        clone.smoothingMaster = smoothingMaster;
        clone.channels = channels;
        clone.samplingStrategy = samplingStrategy;
        clone.filter = filter;
        // Building a new list lets the clone and the source be edited independently.
        // frequencyBands must not be null here, or the foreach throws.
        clone.frequencyBands = new List<int>();
        foreach (int f in frequencyBands)
            clone.frequencyBands.Add(f);
        return clone;
    }

    /// <summary>
    /// These are the values a freshly created audio axis configuration gets: gain 10, filter 0,
    /// smoothing 0.2, stereo channels, averaging, and bands 1, 2 and 3.
    /// </summary>
    public void SetToDefaults() {
        gain = 10;
        filter = 0;
        smoothingMaster = 0.2f;
        channels = AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Stereo;
        samplingStrategy = AudioInputAnalyzer.AudioInputAnalysisConfig.SamplingStrategy.Average;
        frequencyBands = new List<int>() { 1, 2, 3 };
    }

    public void WriteToConfigPassThrough(AudioInputAnalyzer.AudioInputAnalysisConfig configPassThrough) {
        configPassThrough.gain = gain;
        configPassThrough.filter = filter;
        configPassThrough.smoothingMaster = smoothingMaster;
        configPassThrough.channels = channels;
        // A new targetBands list is built on each call, so the analyzer config never holds a
        // reference to frequencyBands.
        configPassThrough.targetBands = new List<int>();
        configPassThrough.samplingStrategy = samplingStrategy;
        foreach (int f in frequencyBands)
            configPassThrough.targetBands.Add(f);
    }
}
