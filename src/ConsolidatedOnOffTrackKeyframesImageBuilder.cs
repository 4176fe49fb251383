/*
 * Lets on/off keyframes show distinct sprites: a keyframe whose on flag is false draws with the
 * off sprite UVs for its selection state, while on keyframes use the base builder's UVs.
 */
using UnityEngine;

public class ConsolidatedOnOffTrackKeyframesImageBuilder : ConsolidatedTrackKeyframesImageBuilder
{
    [SerializeField]
    Sprite unselectedOffSprite;
    [SerializeField]
    Sprite selectedOffSprite;

    protected Vector4 unselectedOffUVs;
    protected Vector4 selectedOffUVs;

    public override void Configure(ConsolidatedTrackKeyframesView parentConsolidatedView)
    {
        base.Configure(parentConsolidatedView);

        // Cached here next to the base UVs, which base.Configure has just set, since GetSpriteUV
        // runs once per keyframe on every mesh rebuild.
        unselectedOffUVs = UnityEngine.Sprites.DataUtility.GetOuterUV(unselectedOffSprite);
        selectedOffUVs = UnityEngine.Sprites.DataUtility.GetOuterUV(selectedOffSprite);
    }

    protected override Vector4 GetSpriteUV(bool selected, IFrameContainer frameContainer)
    {
        if ((frameContainer as OnOffKeyframe).on)
            return base.GetSpriteUV(selected, frameContainer);
        else
        {
            if (!selected)
                return unselectedOffUVs;
            else 
                return selectedOffUVs;
        }
    }
}
