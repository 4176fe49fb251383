// Stand-in for the PrimitivesPro add-on's BaseObject: a primitive on an object that builds its
// mesh into the object's MeshFilter.
using UnityEngine;

namespace PrimitivesPro.GameObjects
{
    public abstract class BaseObject : MonoBehaviour
    {
        public abstract void GenerateGeometry();
    }
}
