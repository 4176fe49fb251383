// Stand-in for the UI extensions add-on's Gradient: a mesh effect that colours its graphic's
// vertices from Vertex1 at the left edge to Vertex2 at the right.
namespace UnityEngine.UI.Extensions
{
    public class Gradient : BaseMeshEffect
    {
        private Color vertex1 = Color.white;
        private Color vertex2 = Color.black;

        public Color Vertex1
        {
            get { return vertex1; }
            set { vertex1 = value; graphic?.SetVerticesDirty(); }
        }

        public Color Vertex2
        {
            get { return vertex2; }
            set { vertex2 = value; graphic?.SetVerticesDirty(); }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            Rect r = graphic.rectTransform.rect;
            UIVertex vertex = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                vertex.color = Color.Lerp(vertex1, vertex2, r.width > 0 ? (vertex.position.x - r.xMin) / r.width : 0f);
                vh.SetUIVertex(vertex, i);
            }
        }
    }
}
