using JalveVio.Bottango.Articulation;
using BotTangoSerial;
using UnityEngine;

/// <summary>
/// Drives a colour light through three dimensions, red, green and blue, each 0..1. Home is the
/// light's home colour, minimum black and maximum white.
/// </summary>
public class ColorLightDriver : EventCasterDriver
{
    public ColorLightDriver(ColorLight colorLight) : base(colorLight)
    {
    }

    public override IAnimatableDriverTarget GetHomeTarget()
    {
        return ColorDriverTargetUtil.ColorToDimensionalTarget(this, (part as ColorLight).homeColor);
    }

    public override IAnimatableDriverTarget GetMinimumTarget()
    {
        return ColorDriverTargetUtil.ColorToDimensionalTarget(this, Color.black);
    }

    public override IAnimatableDriverTarget GetMaximumTarget()
    {
        return ColorDriverTargetUtil.ColorToDimensionalTarget(this, Color.white);
    }

    /// <summary>
    /// The device fades straight from the colour at the curve's start to the colour at its end.
    /// </summary>
    public override ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        long startInMS = movementCurve.GetStartTimeInMS();
        Color start = ColorDriverTargetUtil.DimensionalTargetToColor(movementCurve.GetDriverTargetForPlaybackTimeInMS(startInMS) as DimensionalMovementDriverTarget);
        Color end = ColorDriverTargetUtil.DimensionalTargetToColor(movementCurve.GetDriverTargetForPlaybackTimeInMS(startInMS + movementCurve.GetDurrationInMS()) as DimensionalMovementDriverTarget);
        return new ColorCurve(movementCurve.GetStartTimeInSeconds(), movementCurve.GetStartTimeInSeconds() + movementCurve.GetDurrationInSeconds(), start, end);
    }
}
