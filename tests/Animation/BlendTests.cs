using System.Collections.Generic;
using System.Linq;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

/// <summary>
/// A pose mixer of two poses over a motor (home 0.5), an on/off event and a colour light (home
/// black), with a trigger in the first pose only: the blend of its poses and the curves of its
/// parts sampled along its own curve.
/// </summary>
public class BlendTests
{
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    private readonly OnOffEvent lamp = new OnOffEvent("Lamp", "lamp");
    private readonly ColorLight eye = new ColorLight("Eye", "eye", Color.black);
    private readonly TriggerEvent spark = new TriggerEvent("Spark", "spark");
    private readonly PoseMixer mixer;

    public BlendTests()
    {
        mixer = new PoseMixer("Face", new List<TargetPose>
        {
            new TargetPose("Open", new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), 1f), new OnOffDriverTarget(lamp.GetAnimatableDriver(), true), ColorDriverTargetUtil.ColorToDimensionalTarget(eye.GetAnimatableDriver(), new Color(1f, 0f, 0f)), new TriggerDriverTarget(spark.GetAnimatableDriver()) }),
            new TargetPose("Shut", new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), 0f), new OnOffDriverTarget(lamp.GetAnimatableDriver(), true), ColorDriverTargetUtil.ColorToDimensionalTarget(eye.GetAnimatableDriver(), new Color(0f, 1f, 0f)) })
        });
    }

    private (float motor, bool lamp, Color eye, bool spark) Blend(float open, float shut)
    {
        IAnimatableDriver driver = mixer.GetAnimatableDriver();
        List<IAnimatableDriverTarget> targets = driver.GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(new DimensionalMovementDriverTarget(driver, new List<MovementDriverTarget> { new MovementDriverTarget(driver, open), new MovementDriverTarget(driver, shut) }), true);
        return (targets.OfType<MovementDriverTarget>().Single().targetMovement, targets.OfType<OnOffDriverTarget>().Single().on,
            ColorDriverTargetUtil.DimensionalTargetToColor(targets.OfType<DimensionalMovementDriverTarget>().Single()), targets.OfType<TriggerDriverTarget>().Any());
    }

    [Fact]
    public void PosesBlendByWeightWithHomeTakingTheWeightLeftBelowOne()
    {
        // The trigger fires only when every pose weighing on it holds it.
        Assert.Equal((0.75f, false, new Color(0.5f, 0f, 0f), true), Blend(0.5f, 0f));
        Assert.Equal((0.5f, true, new Color(0.5f, 0.5f, 0f), false), Blend(1f, 1f));
        Assert.Equal((0.5f, false, Color.black, false), Blend(0f, 0f));
    }

    [Fact]
    public void BlenderTakesTheWeightedMeanOfOneKindOnly()
    {
        IAnimatableDriver driver = motor.GetAnimatableDriver();
        MovementDriverTarget low = new MovementDriverTarget(driver, 0.2f);
        Assert.Equal(0.65f, (DriverTargetBlender.Blend(new Dictionary<IAnimatableDriverTarget, float> { { low, 1f }, { new MovementDriverTarget(driver, 0.8f), 3f } }) as MovementDriverTarget).targetMovement, 5);
        Assert.Same(low, DriverTargetBlender.Blend(new Dictionary<IAnimatableDriverTarget, float> { { low, 0.1f } }));
        Assert.Null(DriverTargetBlender.Blend(new Dictionary<IAnimatableDriverTarget, float> { { low, 1f }, { new OnOffDriverTarget(driver, true), 1f } }));
    }

    /// <summary>
    /// Open rises from 0 to 1 and Shut from 0 to 0.6 over a second: until their sum reaches 1
    /// (0.625 s) home takes the rest, then they are shared out, so the motor and the colour bend
    /// there and the lamp, on in both poses, comes on at the first sample after (38/60 s).
    /// </summary>
    [Fact]
    public void PartsCurvesAreSampledAlongTheMixersCurve()
    {
        IAnimatableDriver driver = mixer.GetAnimatableDriver();
        DimensionalCurvedDriverMovementCurve curve = new DimensionalCurvedDriverMovementCurve(driver, new List<BezierCurve>
        {
            new BezierCurve(new Point(0f, 0f), new Point(0f, 0f), new Point(1f, 1f), new Point(0f, 0f)),
            new BezierCurve(new Point(0f, 0f), new Point(0f, 0f), new Point(1f, 0.6f), new Point(0f, 0f))
        });
        List<IMovementCurve> curves = driver.GetAllMovementCurvesForReferenceMovementCurve(curve, true);

        Assert.Same(curve, curves[0]);
        List<CurvedDriverMovementCurve> motorCurves = curves.OfType<CurvedDriverMovementCurve>().ToList();
        Assert.All(motorCurves, c => Assert.Same(motor, c.GetHardwareEffectors().Single()));
        foreach (float time in new[] { 0.3f, 0.6f, 0.9f })
        {
            float expected = Blend(time, 0.6f * time).motor;
            float sampled = (motorCurves.Select(c => c.GetDriverTargetForPlaybackTimeInMS((long)(time * 1000))).First(t => t != null) as MovementDriverTarget).targetMovement;
            Assert.InRange(sampled, expected - 0.02f, expected + 0.02f);
        }
        Assert.Equal(new[] { (0f, false), (1f / 60 * 38, true) }, curves.OfType<OnOffEffectorMovementCurve>().Select(c => (c.timeInSeconds, c.on)));

        // Shared out from half and half to Open alone, the weights' sum stays 1 and the lamp stays on.
        curve = new DimensionalCurvedDriverMovementCurve(driver, new List<BezierCurve>
        {
            new BezierCurve(new Point(0f, 0.5f), new Point(0.3f, 0f), new Point(1f, 1f), new Point(-0.3f, 0f)),
            new BezierCurve(new Point(0f, 0.5f), new Point(0.3f, 0f), new Point(1f, 0f), new Point(-0.3f, 0f))
        });
        Assert.Equal(new[] { true }, driver.GetAllMovementCurvesForReferenceMovementCurve(curve, true).OfType<OnOffEffectorMovementCurve>().Select(c => c.on));

        List<DimensionalCurvedDriverMovementCurve> eyeCurves = curves.OfType<DimensionalCurvedDriverMovementCurve>().Skip(1).ToList();
        Assert.All(eyeCurves, c => Assert.All(c.bezierCurves, b => Assert.Equal((c.bezierCurves[0].Start.X, c.bezierCurves[0].End.X), (b.Start.X, b.End.X))));
        Assert.Equal((0f, 1f), (eyeCurves.First().GetStartTimeInSeconds(), eyeCurves.Last().bezierCurves[0].End.X));

        // 1.01 s is no whole number of samples: the parts are sampled at its end too.
        curve = new DimensionalCurvedDriverMovementCurve(driver, new List<BezierCurve>
        {
            new BezierCurve(new Point(0f, 0f), new Point(0f, 0f), new Point(1.01f, 1f), new Point(0f, 0f)),
            new BezierCurve(new Point(0f, 0f), new Point(0f, 0f), new Point(1.01f, 0f), new Point(0f, 0f))
        });
        Assert.Equal(1.01f, driver.GetAllMovementCurvesForReferenceMovementCurve(curve, true).OfType<CurvedDriverMovementCurve>().Last().bezierCurve.End.X);
    }
}
