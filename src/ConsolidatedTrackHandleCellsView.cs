/*
 * Draws a graph track's tangent handles as one mesh: SetData stores the handle centres and size
 * and marks the graphic dirty, then OnPopulateMesh builds one sprite-textured square per centre.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

/// <summary>
/// Draws every tangent handle of a graph track as one mesh: a square of the sprite per position.
/// </summary>
public class ConsolidatedTrackHandleCellsView : MaskableGraphic
{
    [SerializeField] private Sprite sprite;

    private List<Vector2> positions = new List<Vector2>();
    private float size;
    private Vector4 spriteUVs = Vector4.zero;

    public void Configure()
    {
        // Until this runs, spriteUVs stays zero, so every corner of every square samples the same
        // texture point.
        spriteUVs = DataUtility.GetOuterUV(sprite);
    }

    public void SetData(List<Vector2> positions, float size)
    {
        // The caller's list is kept, not copied, so later edits to it show up at the next mesh
        // rebuild.
        this.positions = positions;
        this.size = size;
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public override Texture mainTexture
    {
        get
        {
            if (sprite.texture == null)
                return s_WhiteTexture;

            return sprite.texture;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        List<UIVertex> vertices = new List<UIVertex>();
        List<int> indices = new List<int>();
        // Positions are from the rect's bottom-left corner, as in OptimizedLineListRenderer.
        Vector2 drawOffset = new Vector2(-rectTransform.pivot.x * rectTransform.rect.width, -rectTransform.pivot.y * rectTransform.rect.height);
        float half = size / 2f;
        foreach (Vector2 position in positions)
        {
            Vector2 center = drawOffset + position;
            int start = vertices.Count;
            vertices.Add(new UIVertex() { position = center + new Vector2(-half, -half), uv0 = new Vector2(spriteUVs.x, spriteUVs.y), color = color });
            vertices.Add(new UIVertex() { position = center + new Vector2(-half, half), uv0 = new Vector2(spriteUVs.x, spriteUVs.w), color = color });
            vertices.Add(new UIVertex() { position = center + new Vector2(half, half), uv0 = new Vector2(spriteUVs.z, spriteUVs.w), color = color });
            vertices.Add(new UIVertex() { position = center + new Vector2(half, -half), uv0 = new Vector2(spriteUVs.z, spriteUVs.y), color = color });
            // Corners are added as bottom-left, top-left, top-right, bottom-right, so triangles
            // (0,1,2) and (2,3,0) cover the square.
            indices.AddRange(new[] { start, start + 1, start + 2, start + 2, start + 3, start });
        }
        vh.AddUIVertexStream(vertices, indices);
    }
}
