// Stand-in for the game engine's VideoPlayer: plays the video file at url into targetTexture. It
// decodes nothing: a video file here is a text file whose first line is
// "<width> <height> <frames a second> <frame count>", which Prepare reads. While it plays, its
// time moves on the stand-in's clock, and it stops at the video's end.
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public string url { get; set; }
        public RenderTexture targetTexture { get; set; }

        public bool isPrepared { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public float frameRate { get; private set; }
        public ulong frameCount { get; private set; }
        public double length => frameRate > 0f ? frameCount / frameRate : 0d;

        private bool playing;
        /// <summary>
        /// The play position when it last started, was paused or was set.
        /// </summary>
        private double position;
        private float positionSetAt;

        /// <summary>
        /// Reads the video's size, rate and length from the file at url.
        /// </summary>
        public void Prepare()
        {
            string[] header = File.ReadLines(url).First().Split(' ');
            width = uint.Parse(header[0]);
            height = uint.Parse(header[1]);
            frameRate = float.Parse(header[2], CultureInfo.InvariantCulture);
            frameCount = ulong.Parse(header[3]);
            isPrepared = true;
        }

        public bool isPlaying
        {
            get
            {
                ReachEnd();
                return playing;
            }
        }

        /// <summary>
        /// The play position in seconds; setting it seeks.
        /// </summary>
        public double time
        {
            get
            {
                ReachEnd();
                return playing ? position + Time.time - positionSetAt : position;
            }
            set
            {
                position = Mathf.Clamp((float)value, 0f, (float)length);
                positionSetAt = Time.time;
            }
        }

        /// <summary>
        /// The frame at the play position; setting it seeks to that frame.
        /// </summary>
        public long frame
        {
            get
            {
                return (long)(time * frameRate);
            }
            set
            {
                time = value / (double)frameRate;
            }
        }

        /// <summary>
        /// Plays from the play position, preparing first if it is not prepared.
        /// </summary>
        public void Play()
        {
            if (!isPrepared)
            {
                Prepare();
            }
            if (!playing)
            {
                positionSetAt = Time.time;
                playing = true;
            }
        }

        public void Pause()
        {
            position = time;
            playing = false;
        }

        /// <summary>
        /// Stops playing and goes back to the start.
        /// </summary>
        public void Stop()
        {
            playing = false;
            position = 0d;
        }

        private void ReachEnd()
        {
            if (playing && position + Time.time - positionSetAt >= length)
            {
                playing = false;
                position = 0d;
            }
        }
    }
}
