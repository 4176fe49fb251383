// Stand-in for the game engine's UI.Image: a graphic that fills its rect with one quad.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            var corners = new List<UIVertex>();
            foreach (Vector2 corner in new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) })
            {
                corners.Add(new UIVertex { position = corner, color = color });
            }
            vh.AddUIVertexStream(corners, new List<int> { 0, 1, 2, 2, 3, 0 });
        }
    }
}
