using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A part that shows a clip's video in the scene as a reference to animate against: the video of
    /// its target media effector, or of the clip's first video track when it has none.
    /// </summary>
    public class ReferenceMedia : Part
    {
        /// <summary>
        /// How the video stands in the scene: turned to face the view, or fixed as the part is turned.
        /// </summary>
        public enum DisplayType
        {
            BillboardInScene,
            FixedInScene
        }

        public DisplayType displayType;
        public BotMediaEffector targetMediaEffector;

        public ReferenceMedia(string name) : base(name)
        {
            Size = Vector3.one;
        }
    }
}
