/*
 * Builds one UI mesh holding a square quad for every non-null keyframe of the parent view, instead
 * of one object per keyframe. Configure must run first to link the view and cache sprite UVs;
 * until then OnPopulateMesh emits nothing. The view's keyframes and selected arrays are read by
 * frame index, and quads are centered on index times xSpacing. Selection picks both the color and,
 * through the overridable GetSpriteUV, the sprite area. SetDirty and UpdateYMinMax only mark the
 * graphic for Unity to rebuild.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class ConsolidatedTrackKeyframesImageBuilder : MaskableGraphic
{
    [SerializeField]
    protected Color unselectedColor = Color.white;
    [SerializeField]
    protected Sprite unselectedSprite;
    [SerializeField]
    protected Color selectedColor = Color.white;
    [SerializeField]
    protected Sprite selectedSprite;
    [SerializeField]
    protected bool evaluateY;

    protected ConsolidatedTrackKeyframesView parentConsolidatedView;
    protected Vector4 unselectedUVs;
    protected Vector4 selectedUVs;
    protected Vector2 yMinMax;
    public virtual void Configure(ConsolidatedTrackKeyframesView parentConsolidatedView)
    {
        this.parentConsolidatedView = parentConsolidatedView;

        unselectedUVs = UnityEngine.Sprites.DataUtility.GetOuterUV(unselectedSprite);
        selectedUVs = UnityEngine.Sprites.DataUtility.GetOuterUV(selectedSprite);
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public void SetDirty()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public void UpdateYMinMax(Vector2 yMinMax)
    {
        this.yMinMax = yMinMax;
        SetDirty();
    }

    #region Unity UI Methods

    /// <summary>
    /// All quads share this one texture, the unselected sprite's; other sprites add only UVs, so
    /// they show correctly only when they lie in the same texture.
    /// </summary>
    public override Texture mainTexture => unselectedSprite.texture == null ? s_WhiteTexture : unselectedSprite.texture;
    protected List<UIVertex> vertexBuffer = new List<UIVertex>();
    protected List<int> indexBuffer = new List<int>();
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        vertexBuffer.Clear();
        indexBuffer.Clear();

        if (parentConsolidatedView == null)
            return;

        if (parentConsolidatedView.keyframes == null)
            return;

        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // Offset of the rect's minimum corner from the pivot; pivot (0.5, 0.5) on a 200 by 40 rect
        // gives (-100, -20).
        Vector2 topLeftOffset = new Vector2(0f, 0f) - rectTransform.pivot;
        topLeftOffset.x *= (width);
        topLeftOffset.y *= (height);

        for (int i = 0; i < parentConsolidatedView.keyframes.Length; i++)
        {
            if(parentConsolidatedView.keyframes[i]!= null)
            {
                Vector2 point = new Vector2(topLeftOffset.x, topLeftOffset.y);
                float yOffset = 0f;
                if (evaluateY)
                {
                    var mk = parentConsolidatedView.keyframes[i] as MovementKeyframe;
                    if(mk != null)
                    {
                        // Mathf.Lerp clamps Movement to 0..1, so the quad's center lands between
                        // yMinMax.x and yMinMax.y; subtracting half the quad size centers it
                        // there.
                        yOffset = Mathf.Lerp(yMinMax.x, yMinMax.y, mk.Movement);
                        yOffset -= (parentConsolidatedView.keyframeWidth + parentConsolidatedView.visualSizeOffset) / 2f;
                    }

                }
                // Centers the quad on frame i: with xSpacing 2, keyframeWidth 10 and
                // visualSizeOffset 2, frame 5 gives 10 - 6 = 4, so the quad spans x 4 to 16.
                point += new Vector2((parentConsolidatedView.xSpacing * i)-(parentConsolidatedView.keyframeWidth + parentConsolidatedView.visualSizeOffset)/2f, yOffset);
                // selected must be at least as long as keyframes; the view rereads both from the
                // data provider whenever it rereads keyframes.
                bool isSelected = parentConsolidatedView.selected[i];
                DrawQuad(vertexBuffer, indexBuffer, isSelected ? selectedColor : unselectedColor, point,
                    new Vector2(point.x + parentConsolidatedView.keyframeWidth + parentConsolidatedView.visualSizeOffset,
                    point.y + parentConsolidatedView.keyframeWidth + parentConsolidatedView.visualSizeOffset),
                    GetSpriteUV(isSelected, parentConsolidatedView.keyframes[i]));
            }
        }
        
        vh.AddUIVertexStream(vertexBuffer, indexBuffer);
    }

    protected virtual Vector4 GetSpriteUV(bool selected, IFrameContainer frameContainer)
    {
        if (!selected)
            return unselectedUVs;
        else
            return selectedUVs;
    }

    /// <summary>
    /// Appends one quad to the shared buffers; indices are offset by the current vertex count so
    /// each quad refers to its own four vertices.
    /// </summary>
    void DrawQuad( List<UIVertex> vertices, List<int> indices, Color quadColor, Vector2 corner1, Vector2 corner2, Vector4 uv)
    {
        UIVertex[] quad = new UIVertex[4];
        int[] faces = new int[6];
        int startIndex = vertices.Count;

        // Initialize Vertex 1
        quad[0].position = corner1;
        // uv is (xMin, yMin, xMax, yMax) as returned by GetOuterUV, so each corner gets the
        // matching sprite corner.
        quad[0].uv0 = new Vector2(uv.x, uv.y);

        // Initialize Vertex 2
        quad[1].position = new Vector2(corner2.x, corner1.y);
        quad[1].uv0 = new Vector2(uv.z, uv.y);

        // Initialize Vertex 3
        quad[2].position = corner2;
        quad[2].uv0 = new Vector2(uv.z, uv.w);

        // Initialize Vertex 4
        quad[3].position = new Vector2(corner1.x, corner2.y);
        quad[3].uv0 = new Vector2(uv.x, uv.w);

        // Initialize Mesh
        quad[0].color = quad[1].color = quad[2].color = quad[3].color = quadColor;

        // Initialize Mesh Faces
        faces[0] = startIndex + 0;
        // Two triangles, 0-2-1 and 3-2-0, cover the quad with the same winding.
        faces[1] = startIndex + 2;
        faces[2] = startIndex + 1;

        faces[3] = startIndex + 3;
        faces[4] = startIndex + 2;
        faces[5] = startIndex + 0;

        // Push Mesh Data on to Stack
        vertices.AddRange(quad);
        indices.AddRange(faces);
    }

    #endregion
}
