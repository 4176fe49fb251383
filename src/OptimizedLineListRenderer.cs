/*
 * A canvas graphic that draws separate line segments: it reads its points in pairs and turns each
 * pair into a quad of two triangles, textured with the sprite's outer UVs and tinted with the
 * graphic's colour. SetData swaps in new points and marks the graphic dirty, and Unity then
 * rebuilds the mesh through OnPopulateMesh. Configure reads the UVs from the sprite, so it should
 * run before the first draw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

/// <summary>
/// Line renderer for UI canvas.
/// </summary>
public class OptimizedLineListRenderer : MaskableGraphic
{
    [SerializeField] private Sprite sprite;
    [SerializeField] private float thickness;

    private List<UIVertex>      vertexBuffer = new List<UIVertex>();
    private List<int>           indexBuffer = new List<int>();
    private List<Vector2>       linePoints = new List<Vector2>();
    private Vector4             spriteUVs = Vector4.zero;

    public virtual void Configure()
    {
        spriteUVs = DataUtility.GetOuterUV(sprite);
    }

    public void SetData(List<Vector2> linePoints)
    {
        // The caller's list is kept as a reference, so later changes to it show up at the next
        // mesh rebuild.
        this.linePoints = linePoints;
        this.SetDirty();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        this.SetVerticesDirty();
        this.SetMaterialDirty();
    }

    public void SetDirty()
    {
        this.SetVerticesDirty();
        this.SetMaterialDirty();
    }

    public override Texture mainTexture
    {
        get
        {
            // With no sprite or texture the lines draw with the white texture in the graphic's
            // colour.
            if (sprite == null || sprite.texture == null)
                return s_WhiteTexture;

            return sprite.texture;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        vertexBuffer.Clear();
        indexBuffer.Clear();

        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;
        // Shifts the origin from the pivot to the rect's bottom-left corner. Example: pivot (0.5,
        // 0.5) on a 200 by 100 rect gives (-100, -50).
        Vector2 drawOffset = new Vector2(0, 0) - rectTransform.pivot;
        drawOffset.x *= width;
        drawOffset.y *= height;

        // vh has already been cleared, so an empty or odd-length list leaves no segments drawn at
        // all.
        if (linePoints.Count == 0 || linePoints.Count % 2 != 0)
        {
            return;
        }

        for (int j = 0; j < linePoints.Count; j += 2)
        {
            Vector2 point1 = drawOffset + linePoints[j];
            Vector2 point2 = drawOffset + linePoints[j + 1];
            DrawSegment(point1, point2);
        }

        vh.AddUIVertexStream(vertexBuffer, indexBuffer);
    }

    /// <summary>
    /// Offsets both ends by half the thickness along the unit perpendicular. Example: p1 (0, 0), p2
    /// (10, 0) and thickness 4 give the normal (0, 1) and the corners (0, -2), (0, 2), (10, 2) and
    /// (10, -2).
    /// </summary>
    private void DrawSegment(Vector2 p1, Vector2 p2)
    {
        //get normal of line for perpendicular thickness
        float magnitude = Mathf.Sqrt(Mathf.Pow(p1.y - p2.y, 2) + Mathf.Pow(p2.x - p1.x, 2));
        // A perpendicular of unit length; a zero-length segment has none and draws as a point.
        Vector2 normal = magnitude > 0f ? new Vector2(p1.y - p2.y, p2.x - p1.x) / magnitude : Vector2.zero;
        Vector2 thicknessOffset = normal * (thickness / 2f);

        Vector2 topLeft = p1 - thicknessOffset;
        Vector2 topRight = p1 + thicknessOffset;
        Vector2 bottomRight = p2 + thicknessOffset;
        Vector2 bottomLeft = p2 - thicknessOffset;
        UIVertex BL = new UIVertex() { position = bottomLeft, uv0 = new Vector2(spriteUVs.x, spriteUVs.y) };
        UIVertex TL = new UIVertex() { position = topLeft, uv0 = new Vector2(spriteUVs.z, spriteUVs.y) };
        UIVertex TR = new UIVertex() { position = topRight, uv0 = new Vector2(spriteUVs.z, spriteUVs.w) };
        UIVertex BR = new UIVertex() { position = bottomRight, uv0 = new Vector2(spriteUVs.x, spriteUVs.w) };

        BL.color = TL.color = TR.color = BR.color = color;

        // Indexes are offset by the vertices already buffered, because every segment shares one
        // vertex list.
        int vertStartIndex = vertexBuffer.Count;

        vertexBuffer.Add(BL);
        vertexBuffer.Add(TL);
        vertexBuffer.Add(TR);
        vertexBuffer.Add(BR);

        // The triangles (0, 2, 1) and (3, 2, 0) together cover the quad from its four corners.
        indexBuffer.Add(vertStartIndex);
        indexBuffer.Add(vertStartIndex + 2);
        indexBuffer.Add(vertStartIndex + 1);

        indexBuffer.Add(vertStartIndex + 3);
        indexBuffer.Add(vertStartIndex + 2);
        indexBuffer.Add(vertStartIndex);
    }


}
