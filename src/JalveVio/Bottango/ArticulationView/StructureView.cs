using UnityEngine;

namespace JalveVio.Bottango.ArticulationView
{
    /// <summary>
    /// The view of a structure part: a shape drawn with the structure material, that follows the
    /// part's size and pivot.
    /// </summary>
    public class StructureView : PartView
    {
        [SerializeField]
        protected Material mat;
        protected MeshFilter meshFilter;
    }
}
