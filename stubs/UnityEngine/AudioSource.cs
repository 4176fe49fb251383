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
