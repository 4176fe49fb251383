using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns a colour light's three dimensional target (red, green, blue, each 0..1) into a colour and
/// back.
/// </summary>
public static class ColorDriverTargetUtil
{
    public static Color DimensionalTargetToColor(DimensionalMovementDriverTarget target)
    {
        return new Color(target.targetMovements[0].targetMovement, target.targetMovements[1].targetMovement, target.targetMovements[2].targetMovement);
    }

    public static DimensionalMovementDriverTarget ColorToDimensionalTarget(IAnimatableDriver driver, Color color)
    {
        return new DimensionalMovementDriverTarget(driver, new List<MovementDriverTarget>
        {
            new MovementDriverTarget(driver, color.r),
            new MovementDriverTarget(driver, color.g),
            new MovementDriverTarget(driver, color.b)
        });
    }
}
