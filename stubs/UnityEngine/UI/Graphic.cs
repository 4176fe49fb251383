// Stand-in for the game engine's UI.Graphic: a UI object drawn from a mesh. Setting its vertices
// dirty, or resizing its rect, has the mesh rebuilt through OnPopulateMesh at the end of the
// frame, as the engine's canvas update does, then has the object's mesh effects change it; the
// stand-in keeps the last built mesh in `mesh` (it draws nothing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        protected static Texture2D s_WhiteTexture = new Texture2D(4, 4);

        [System.NonSerialized]
        private bool rebuildRegistered;

        public virtual Color color { get; set; } = Color.white;

        /// <summary>
        /// Stand-in only: the mesh of the last rebuild, which the engine would hand the renderer.
        /// </summary>
        public VertexHelper mesh { get; } = new VertexHelper();

        public virtual Texture mainTexture => s_WhiteTexture;

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetVerticesDirty()
        {
            if (!rebuildRegistered)
            {
                rebuildRegistered = true;
                EngineLoop.EndOfFrame += Rebuild;
            }
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetVerticesDirty();
        }

        public virtual void SetMaterialDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        private void Rebuild()
        {
            EngineLoop.EndOfFrame -= Rebuild;
            rebuildRegistered = false;
            if (this != null && isActiveAndEnabled)
            {
                OnPopulateMesh(mesh);
                foreach (BaseMeshEffect effect in gameObject.GetComponents<BaseMeshEffect>())
                {
                    effect.ModifyMesh(mesh);
                }
            }
        }
    }
}
