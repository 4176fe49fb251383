/*
 * Settings the input-system provider passes to InputSmoother: smoothing strength and the output
 * clamp range.
 */
using UnityEngine;

public class InputSystemProcessingConfig : IControlMapInputProviderProcessingConfig
{
    public float smoothingMaster;
    public Vector2 smoothingClampRange;
}
