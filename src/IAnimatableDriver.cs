/*
 * Contract for the object that moves an animatable toward targets. It applies targets; reports
 * current, home, minimum and maximum targets; and estimates move durations, which may be null. It
 * walks sibling and sub-animatables with their targets, lists hardware effectors optionally
 * including those of sub-animatables, and converts movement curves into serial curves for the
 * device library.
 */
using System.Collections.Generic;

public interface IAnimatableDriver
{
    IAnimatable GetAnimatable();
    void ExpressTarget(IAnimatableDriverTarget driverTarget);

    IAnimatableDriverTarget GetCurrentTarget();
    IAnimatableDriverTarget GetHomeTarget();
    IAnimatableDriverTarget GetMinimumTarget();

    IAnimatableDriverTarget GetMaximumTarget();

    float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget);
    float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget);


    List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true);

    List<IAnimatable> GetAllSiblingAnimatables();
    List<IAnimatable> GetAllSubAnimatables(bool includeSiblings);
    List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings);
    
    List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors);

    BotTangoSerial.ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve);
}
