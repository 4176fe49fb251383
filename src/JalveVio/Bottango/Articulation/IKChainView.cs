using JalveVio.Bottango.ArticulationView;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Shows an IK chain in the view.
    /// </summary>
    public class IKChainView : PartView
    {
        /// <summary>
        /// Re-poses the shown chain at its parts' current targets. The first commit has no chain
        /// solver or chain geometry, so there is nothing to re-pose yet.
        /// </summary>
        public void UpdatePositionToTarget()
        {
        }
    }
}
