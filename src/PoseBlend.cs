using JalveVio.Bottango.Articulation;

/// <summary>
/// A part that blends poses over one or two dimensions. With one dimension, a dimensional control
/// map binds only its second sub map.
/// </summary>
public class PoseBlend : Part
{
    public BlendDimensions blendDimensions;

    public PoseBlend(string name) : base(name)
    {
    }
}
