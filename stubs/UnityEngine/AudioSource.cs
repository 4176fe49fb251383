// Stand-in for the game engine's AudioSource: a component that plays an AudioClip. It makes no
// sound; its play position moves on the stand-in's clock (Time.time) while it plays, and it stops
// at the clip's end.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool mute { get; set; }

        private bool playing;
        /// <summary>
        /// The play position when it last started, was paused or was set.
        /// </summary>
        private float position;
        private float positionSetAt;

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
        public float time
        {
            get
            {
                ReachEnd();
                return playing ? position + Time.time - positionSetAt : position;
            }
            set
            {
                position = Mathf.Clamp(value, 0f, clip.length);
                positionSetAt = Time.time;
            }
        }

        /// <summary>
        /// Plays from the play position (where it was paused or set).
        /// </summary>
        public void Play()
        {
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
        /// Fills samples with the channel's last samples played, up to the play position.
        /// </summary>
        public void GetOutputData(float[] samples, int channel)
        {
            System.Array.Clear(samples, 0, samples.Length);
            if (clip == null || !isPlaying)
            {
                return;
            }
            int end = Mathf.Min((int)(time * clip.frequency), clip.samples);
            int start = Mathf.Max(0, end - samples.Length);
            float[] frames = new float[(end - start) * clip.channels];
            clip.GetData(frames, start);
            for (int i = 0; i < end - start; i++)
            {
                samples[samples.Length - (end - start) + i] = frames[i * clip.channels + channel % clip.channels];
            }
        }

        private void ReachEnd()
        {
            if (playing && position + Time.time - positionSetAt >= clip.length)
            {
                playing = false;
                position = 0f;
            }
        }
    }
}
