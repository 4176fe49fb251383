// Stand-in for the game engine's WaitForSeconds: waits on the stand-in's clock (Time.time).
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        private readonly float seconds;
        private float? until;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }

        internal override bool KeepWaiting
        {
            get
            {
                if (until == null)
                {
                    until = Time.time + seconds;
                }
                return Time.time < until.Value;
            }
        }
    }
}
