// Stand-in for the game engine's AudioClip: sound as samples at a frequency. The engine imports
// audio files itself; here FromWavFile (stand-in only) reads a WAV file (integer PCM of 8 to 32
// bits, or 32-bit float).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Interleaved samples, -1..1.
        /// </summary>
        private float[] data;

        public int channels { get; private set; }
        public int frequency { get; private set; }
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;

        /// <summary>
        /// Fills data with the interleaved samples from the sample frame offsetSamples on.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        /// <summary>
        /// Writes interleaved samples into the clip from the sample frame offsetSamples on.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }

        public static AudioClip FromWavFile(string path)
        {
            using BinaryReader reader = new BinaryReader(File.OpenRead(path));
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF" || Encoding.ASCII.GetString(reader.ReadBytes(8), 4, 4) != "WAVE")
            {
                throw new InvalidDataException("not a WAV file: " + path);
            }
            AudioClip clip = new AudioClip { name = Path.GetFileNameWithoutExtension(path) };
            int format = 0, bits = 0;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                byte[] chunk = reader.ReadBytes(size + (size & 1));
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(chunk, 0);
                    clip.channels = BitConverter.ToUInt16(chunk, 2);
                    clip.frequency = BitConverter.ToInt32(chunk, 4);
                    bits = BitConverter.ToUInt16(chunk, 14);
                    // WAVE_FORMAT_EXTENSIBLE names the format in its sub-format's first two bytes.
                    if (format == 0xFFFE)
                    {
                        format = BitConverter.ToUInt16(chunk, 24);
                    }
                }
                else if (id == "data")
                {
                    int width = bits / 8;
                    clip.data = new float[size / width];
                    for (int i = 0; i < clip.data.Length; i++)
                    {
                        clip.data[i] = Sample(chunk, i * width, width, format == 3);
                    }
                }
            }
            return clip;
        }

        private static float Sample(byte[] bytes, int at, int width, bool isFloat)
        {
            if (isFloat)
            {
                return BitConverter.ToSingle(bytes, at);
            }
            if (width == 1)
            {
                return (bytes[at] - 128) / 128f;
            }
            // Little-endian signed integer of width bytes, read into the top of an int.
            int value = 0;
            for (int b = 0; b < width; b++)
            {
                value |= bytes[at + b] << (8 * (4 - width + b));
            }
            return value / 2147483648f;
        }
    }
}
