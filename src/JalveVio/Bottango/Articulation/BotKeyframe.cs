using Newtonsoft.Json;
using JalveVio.Utils;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Base keyframe. Its Frame must match its slot in the track lookup.
    /// </summary>
    public abstract class BotKeyframe : ISelectable, IFrameContainer
    {
        protected bool initialized = false;

        public BotAnimationTrack animationTrack;

        private int _frame;
        public int Frame
        {
            get
            {
                return _frame;
            }
            set
            {
                // An initialized keyframe in a track moves its slot in the track lookup with it.
                if (initialized && animationTrack != null)
                    animationTrack.MoveKeyframe(this, value);
                else
                    _frame = value;
            }
        }

        public abstract ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe);

        public abstract BotKeyframe CreateClone(BotAnimationTrack parentTrack);

        public BotKeyframe() { }

        public void Initialize()
        {
            initialized = true;
        }

        //warning, use this to carefully manage order if multiple keyframes
        public void DirectSetFrame(int newFrame)
        {
            if (newFrame < 0)
            {
                newFrame = 0;
            }
            _frame = newFrame;
        }
    }
}
