/*
 * Adds a pooled accessory object for every keyframe on top of the base mesh. Each mesh rebuild
 * only sets a flag; the next LateUpdate walks the parent view's keyframes, finds each one's next
 * non-null keyframe, and calls SetView on a reused or newly instantiated accessory with the span's
 * x position and width. Accessories left over after the walk are destroyed from the end of the
 * list. Configure must run first so the pool list exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsolidatedTrackKeyframesImageBuilderWithAccessoryObjects : ConsolidatedTrackKeyframesImageBuilder
{
    [SerializeField]
    Transform accessoryParent;
    [SerializeField]
    GameObject accessoryTemplate;
    [SerializeField]
    List<IConsolidatedTrackKeyframesImageBuilderAccessoryObject> spawnedAccessories;

    bool accessoriesDirty;

    public override void Configure(ConsolidatedTrackKeyframesView parentConsolidatedView)
    {
        base.Configure(parentConsolidatedView);

        spawnedAccessories = new List<IConsolidatedTrackKeyframesImageBuilderAccessoryObject>();

        accessoriesDirty = true;

    }

    #region Unity UI Methods

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        // Accessory work is deferred to LateUpdate; several mesh rebuilds in one frame still cause
        // a single accessory pass.
        accessoriesDirty = true;
    }

    protected void LateUpdate()
    {
        if (accessoriesDirty)
        {
            // Cleared before the null check, so a rebuild with no parent view or keyframes yet is
            // not retried every frame.
            accessoriesDirty = false;

            int numUsed = 0;
            if (parentConsolidatedView == null || parentConsolidatedView.keyframes == null)
                return;

            for (int i = 0; i < parentConsolidatedView.keyframes.Length; i++)
            {
                if (parentConsolidatedView.keyframes[i] != null)
                {

                    IFrameContainer nextFrame = null;
                    // Nearest later non-null keyframe; stays null for the last keyframe.
                    for (int j = i+1; j < parentConsolidatedView.keyframes.Length; j++)
                    {
                        if (parentConsolidatedView.keyframes[j] != null)
                        {
                            nextFrame = parentConsolidatedView.keyframes[j];
                            break;
                        }
                    }
                    

                    float distToNextKeyframe = 0f;
                    // Left edge of frame i in local rect units, not centered like the base quads:
                    // width 300 with 100 frames puts frame 10 at 30, and a next frame 20 gives a
                    // span of 60 - 30 = 30.
                    float xPosition = rectTransform.rect.width * ((float)i / parentConsolidatedView.animationLengthInFrames);
                    if(nextFrame != null)
                    {
                        distToNextKeyframe = rectTransform.rect.width * ((float)nextFrame.Frame / parentConsolidatedView.animationLengthInFrames) - xPosition;
                    }

                    // Reuses spawned accessories in order and instantiates the template only when
                    // the pool is shorter than the number needed.
                    if(numUsed+1 > spawnedAccessories.Count)
                    {
                        GameObject go = Instantiate(accessoryTemplate, accessoryParent);           
                        go.SetActive(true);
                        IConsolidatedTrackKeyframesImageBuilderAccessoryObject comp = go.GetComponent<IConsolidatedTrackKeyframesImageBuilderAccessoryObject>();      
                        spawnedAccessories.Add(comp);
                    }
                    spawnedAccessories[numUsed].SetView(parentConsolidatedView.keyframes[i], 
                        nextFrame, 
                        xPosition, 
                        distToNextKeyframe, 
                        parentConsolidatedView.dataProvider);

                    numUsed++;
                }
            }

            if(numUsed < spawnedAccessories.Count)
            {
                // Trims from the end so the first numUsed entries, just updated, are kept.
                int numToDestroy = spawnedAccessories.Count - numUsed;
                for (int i = 0; i < numToDestroy; i++)
                {
                    spawnedAccessories[spawnedAccessories.Count-1].Destroy();
                    spawnedAccessories.RemoveAt(spawnedAccessories.Count - 1);
                }
            }
        }
    }

    #endregion
}
