/*
 * Drives one Motor with a single 0..1 movement value and keeps the most recently expressed
 * MovementDriverTarget. The current target is a clone of that target, or of the starting target
 * until something is expressed. For rebuilding and serial conversion, only
 * CurvedDriverMovementCurve is accepted, and its BezierCurve serves directly as the serial curve.
 * The motor is the sole hardware effector, and there are no sub or sibling animatables.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using BotTangoSerial;
using UnityEngine;

public class DirectMotorDriver : IAnimatableDriver
{
    protected Motor motor;

    protected MovementDriverTarget lastExpressedTarget;
    protected MovementDriverTarget startingTarget;

    public DirectMotorDriver(Motor motor, float startingMovement)
    {
        this.motor = motor;
        startingTarget = new MovementDriverTarget(this, startingMovement);
    }

    /// <summary>
    /// The cast leaves null for any other target type, and GetCurrentTarget then falls back to the
    /// starting target. The motor's view is updated only when it exists and is treated as a
    /// MotorView.
    /// </summary>
    public virtual void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        lastExpressedTarget = driverTarget as MovementDriverTarget;

        //motor specific Handling
        if (motor.partView != null)
        {
            (motor.partView as MotorView).UpdateModelMovement(GetCurrentTarget());
        }
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        //returns 0-1 movement, not actual movement
        return new MovementDriverTarget(this, motor.GetHomeMovement());
    }

    /// <summary>
    /// The minimum and maximum are the ends of the normalized range, 0 and 1, not physical motor
    /// positions.
    /// </summary>
    public IAnimatableDriverTarget GetMinimumTarget()
    {
        return new MovementDriverTarget(this, 0);
    }

    public IAnimatableDriverTarget GetMaximumTarget()
    {
        return new MovementDriverTarget(this, 1);
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        if(lastExpressedTarget == null)
        {
            return startingTarget.Clone();
        }
        return lastExpressedTarget.Clone();
    }

    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        var effectors = new List<IHardwareEffector>();
        effectors.Add(motor);
        return effectors;
    }

    public IAnimatable GetAnimatable()
    {
        return motor;
    }

    /// <summary>
    /// The time is the absolute movement change divided by the motor's maximum normalized movement
    /// per second. Moving 0.2 to 0.8 at 0.5 per second takes 1.2 s. The result is null for
    /// non-movement targets or when the motor reports no maximum.
    /// </summary>
    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startingTarget, IAnimatableDriverTarget endingTarget)
    {
        if (startingTarget is MovementDriverTarget && endingTarget is MovementDriverTarget)
        {
            var maxMovePerSecond = motor.GetMaxNormalizedMovementPerSecond();
            if (maxMovePerSecond != null)
            {
                var startingMovement = (startingTarget as MovementDriverTarget).targetMovement;
                var movementChange = Mathf.Abs((endingTarget as MovementDriverTarget).targetMovement - startingMovement);
                return movementChange / (float)maxMovePerSecond;
            }
        }   
        return null;
    }

    /// <summary>
    /// The maximum-speed time is divided by JogSpeedMultiplier, so a multiplier of 2 turns 1.2 s
    /// into 0.6 s.
    /// </summary>
    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startingTarget, IAnimatableDriverTarget endingTarget)
    {        
        var maxSpeed = this.GetMaximumSpeedOfMoveInSeconds(startingTarget, endingTarget);
        if (maxSpeed != null)
        {
            maxSpeed = (float)maxSpeed/ motor.JogSpeedMultiplier;
        }
        return maxSpeed;
    }

    /// <summary>
    /// A new curve bound to this driver, with the motor as its only effector, is built from the
    /// reference curve's Bezier. Any other curve type gives an empty list, and the include flag is
    /// not used.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        List<IMovementCurve> result = new List<IMovementCurve>();

        if (!(movementCurve is CurvedDriverMovementCurve))
            return result;

        result.Add(new CurvedDriverMovementCurve(this, (movementCurve as CurvedDriverMovementCurve).bezierCurve, new List<IHardwareEffector>() { motor }));

        return result;
    }

    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings)
    {
        return new List<IAnimatable>();
    }

    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        return new List<IAnimatableDriverTarget>();
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }

    /// <summary>
    /// This returns the same BezierCurve instance the movement curve holds, not a new one.
    /// </summary>
    public ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        if (movementCurve is CurvedDriverMovementCurve)
        {
            return (movementCurve as CurvedDriverMovementCurve).bezierCurve;
        }
        
        Debug.LogError("Motor recieved incompatible movement curve for conversion to serial curve");
        return null;
    }
}
