/// <summary>
/// A driver target value that can be cloned, compared, and relinked to its driver after
/// deserialization.
/// </summary>
public interface IAnimatableDriverTarget
{
    IAnimatableDriver GetAnimatableDriver();
    //same type, same value
    IAnimatableDriverTarget Clone();
    void RebuildAfterDesierialization(IAnimatableDriver driver);
    bool IsEquivilent(IAnimatableDriverTarget other);
}
