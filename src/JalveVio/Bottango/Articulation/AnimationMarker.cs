namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A marker the user puts at a frame of a track.
    /// </summary>
    public class AnimationMarker : ISelectable
    {
        public int frame;
        public BotAnimationTrack animationTrack;

        public AnimationMarker(int frame, BotAnimationTrack animationTrack)
        {
            this.frame = frame;
            this.animationTrack = animationTrack;
        }
    }
}
