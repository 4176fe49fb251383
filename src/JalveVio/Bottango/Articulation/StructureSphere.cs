using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A sphere structure: Size.x is its diameter; Hemisphere is the fraction of its height cut off
    /// its bottom (0 a whole sphere, 0.5 a half).
    /// </summary>
    public class StructureSphere : Structure
    {
        private float hemisphere;

        public StructureSphere(string name, float diameter) : base(name, new Vector3(diameter, diameter, diameter))
        {
        }

        public float Hemisphere
        {
            get
            {
                return hemisphere;
            }
            set
            {
                hemisphere = value;
                if (partView != null)
                {
                    (partView as StructureSphereView).UpdateViewHemishpere();
                }
            }
        }
    }
}
