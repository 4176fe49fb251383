using System.Collections.Generic;
using System.Linq;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Mixes target poses: each pose is a dimension whose movement (0..1) is how much of the pose
    /// the animatables in it take on. It has no hardware of its own; its movements become curves
    /// of the animatables in its poses.
    /// </summary>
    public class PoseMixer : Part, IAnimatable, IDimensionalAnimatable
    {
        public List<TargetPose> targetPoses;
        private PoseMixerDriver driver;

        public PoseMixer(string name, List<TargetPose> targetPoses) : base(name)
        {
            this.targetPoses = targetPoses;
            driver = new PoseMixerDriver(this);
        }

        public IAnimatableDriver GetAnimatableDriver()
        {
            return driver;
        }

        public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
        {
            return new DimensionalAnimationTrack(this, parentClip);
        }

        /// <summary>
        /// A dimensional map: one movement sub map for each target pose.
        /// </summary>
        public ILiveControlMap CreateNewControlMap()
        {
            ControlMap_DimensionalMovement map = new ControlMap_DimensionalMovement();
            map.InitAsNew(this);
            return map;
        }

        public int GetNumberOfTotalDimensions()
        {
            return targetPoses.Count;
        }

        public int GetNumberOfAnimatableDimensions()
        {
            return targetPoses.Count;
        }

        public List<int> GetAnimatableDimensionIndexes()
        {
            return Enumerable.Range(0, targetPoses.Count).ToList();
        }

        public string GetDimensionDescription(int dimension)
        {
            return targetPoses[dimension].Name;
        }
    }
}
