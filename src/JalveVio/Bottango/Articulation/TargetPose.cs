using System.Collections.Generic;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A pose of a pose mixer: a target for each animatable the pose moves.
    /// </summary>
    public class TargetPose : Part
    {
        public List<IAnimatableDriverTarget> targets;

        public TargetPose(string name, List<IAnimatableDriverTarget> targets) : base(name)
        {
            this.targets = targets;
        }
    }
}
