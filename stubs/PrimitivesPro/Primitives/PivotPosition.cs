// Stand-in for the PrimitivesPro add-on's PivotPosition: where a primitive's origin sits on its
// shape. Center puts it at the centre of the shape's bounds.
namespace PrimitivesPro.Primitives
{
    public enum PivotPosition
    {
        Center
    }
}
