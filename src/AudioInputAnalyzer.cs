using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns what an AudioSource plays into a level of 0..1 (finalData) and per-band levels
/// (bandData): eight octave bands from 63 Hz, each the peak amplitude of its frequencies.
/// </summary>
public class AudioInputAnalyzer
{
    /// <summary>
    /// The settings of the analysis, handed in by an audio axis.
    /// </summary>
    public class AudioInputAnalysisConfig : IControlMapInputProviderProcessingConfig
    {
        public enum Channels { Left, Right, Stereo }
        public enum SamplingStrategy { Average, Peak }

        public float gain;
        /// <summary>
        /// The level under which input counts as silence; the rest is stretched to 0..1.
        /// </summary>
        public float filter;
        public float smoothingMaster;
        public Channels channels;
        public SamplingStrategy samplingStrategy;
        public List<int> targetBands;
    }

    const int sampleCount = 1024;
    static readonly float[] bandCenters = { 63f, 125f, 250f, 500f, 1000f, 2000f, 4000f, 8000f };

    public float[] bandData = new float[bandCenters.Length];
    public float finalData;

    private float[] left = new float[sampleCount];
    private float[] right = new float[sampleCount];
    private InputSmoother smoother = new InputSmoother();

    public void Update(AudioSource source, AudioInputAnalysisConfig config)
    {
        source.GetOutputData(left, 0);
        source.GetOutputData(right, 1);
        float[] mono = new float[sampleCount];
        for (int i = 0; i < sampleCount; i++)
        {
            mono[i] = config.channels == AudioInputAnalysisConfig.Channels.Left ? left[i]
                : config.channels == AudioInputAnalysisConfig.Channels.Right ? right[i] : (left[i] + right[i]) / 2f;
        }
        int frequency = source.clip.frequency;
        for (int band = 0; band < bandCenters.Length; band++)
        {
            bandData[band] = PeakAmplitude(mono, frequency, bandCenters[band] / Mathf.Sqrt(2f), bandCenters[band] * Mathf.Sqrt(2f));
        }

        float level = 0f;
        foreach (int band in config.targetBands)
        {
            if (config.samplingStrategy == AudioInputAnalysisConfig.SamplingStrategy.Peak)
            {
                level = Mathf.Max(level, bandData[band]);
            }
            else
            {
                level += bandData[band] / config.targetBands.Count;
            }
        }
        level = Mathf.Clamp01((level * config.gain - config.filter) / (1f - config.filter));
        finalData = smoother.Update(level, config.smoothingMaster, ControlMapInputProvider_Audio.rampChangeRate,
            ControlMapInputProvider_Audio.rampRangeMin, ControlMapInputProvider_Audio.rampRangeMax, new Vector2(0f, 1f));
    }

    /// <summary>
    /// The largest sine amplitude among the frequency bins from low to high (Hann window).
    /// </summary>
    private static float PeakAmplitude(float[] samples, int frequency, float low, float high)
    {
        float peak = 0f;
        int n = samples.Length;
        for (int bin = Mathf.Max(1, Mathf.CeilToInt(low * n / frequency)); bin <= Mathf.Min(n / 2 - 1, (int)(high * n / frequency)); bin++)
        {
            double re = 0, im = 0;
            for (int i = 0; i < n; i++)
            {
                double w = 0.5 - 0.5 * System.Math.Cos(2 * System.Math.PI * i / (n - 1));
                double angle = 2 * System.Math.PI * bin * i / n;
                re += samples[i] * w * System.Math.Cos(angle);
                im -= samples[i] * w * System.Math.Sin(angle);
            }
            peak = Mathf.Max(peak, (float)(4 * System.Math.Sqrt(re * re + im * im) / n));
        }
        return peak;
    }
}
