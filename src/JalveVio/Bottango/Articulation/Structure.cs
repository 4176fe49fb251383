using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A part that only gives the model its shape; the plain one is an empty point. Its pivot is the
    /// point of the part at the view's origin.
    /// </summary>
    public class Structure : Part
    {
        private Pivot pivot;
        /// <summary>
        /// The user's pivot as a normalized offset within the part, for Pivot.Custom.
        /// </summary>
        private Vector3 customPivot;

        public Structure(string name, Vector3 size) : base(name)
        {
            Size = size;
        }

        public void SetPivot(Pivot pivot, Vector3 customPivot = default(Vector3))
        {
            this.pivot = pivot;
            this.customPivot = customPivot;
            if (partView != null)
            {
                partView.UpdateMesh();
            }
        }

        /// <summary>
        /// Where the part's centre lies from its pivot: the pivot's normalized offset (each 1 half
        /// the size), reversed and scaled by half the size.
        /// </summary>
        public Vector3 GetPivotVector()
        {
            Vector3 normalized = pivot switch
            {
                Pivot.Top => new Vector3(0f, 1f, 0f),
                Pivot.Bottom => new Vector3(0f, -1f, 0f),
                Pivot.Left => new Vector3(-1f, 0f, 0f),
                Pivot.Right => new Vector3(1f, 0f, 0f),
                Pivot.Forward => new Vector3(0f, 0f, -1f),
                Pivot.Back => new Vector3(0f, 0f, 1f),
                Pivot.Custom => customPivot,
                _ => Vector3.zero,
            };
            return new Vector3(-normalized.x * Size.x, -normalized.y * Size.y, -normalized.z * Size.z) / 2f;
        }
    }
}
