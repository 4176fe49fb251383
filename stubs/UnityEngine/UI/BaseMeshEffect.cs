// Stand-in for the game engine's UI.BaseMeshEffect: a component that changes the mesh of the
// Graphic on its object after each rebuild.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
