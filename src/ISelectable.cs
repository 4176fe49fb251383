/// <summary>
/// Something the user can select: a part, a keyframe, a track or a marker.
/// </summary>
public interface ISelectable
{
}
