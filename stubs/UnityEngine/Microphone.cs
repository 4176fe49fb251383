// Stand-in for the game engine's Microphone: the recording devices present, and recording from
// one into an AudioClip. A device stand-in is plugged in with the signal it hears (an AudioClip,
// e.g. read from a WAV file); recording copies that signal into the clip as the clock runs.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Microphone
    {
        private static readonly Dictionary<string, AudioClip> heard = new Dictionary<string, AudioClip>();
        private static readonly Dictionary<string, float> startedAt = new Dictionary<string, float>();

        public static string[] devices => heard.Keys.ToArray();

        /// <summary>
        /// Plugs in a device that hears the given signal (stand-in only).
        /// </summary>
        public static void Plug(string deviceName, AudioClip signal)
        {
            heard[deviceName] = signal;
        }

        public static void Unplug(string deviceName)
        {
            heard.Remove(deviceName);
            startedAt.Remove(deviceName);
        }

        /// <summary>
        /// Starts recording lengthSec seconds at the signal's frequency (the device's own rate).
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            AudioClip signal = heard[deviceName];
            AudioClip clip = AudioClip.Create(deviceName, lengthSec * signal.frequency, signal.channels, signal.frequency, false);
            float[] data = new float[Mathf.Min(clip.samples, signal.samples) * signal.channels];
            signal.GetData(data, 0);
            clip.SetData(data, 0);
            startedAt[deviceName] = Time.time;
            return clip;
        }

        public static void End(string deviceName)
        {
            startedAt.Remove(deviceName);
        }

        public static bool IsRecording(string deviceName)
        {
            return startedAt.ContainsKey(deviceName);
        }

        /// <summary>
        /// The sample frame being recorded now.
        /// </summary>
        public static int GetPosition(string deviceName)
        {
            return startedAt.TryGetValue(deviceName, out float at) ? (int)((Time.time - at) * heard[deviceName].frequency) : 0;
        }
    }
}
