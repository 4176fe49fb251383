/*
 * Checks the target each control axis gives, frame by frame. Each test builds a fresh control map
 * for a part, binds pad controls through input-system providers, sets control values and steps the
 * engine. Movement axes are checked for digital buttons and the d-pad, on/off axes for digital and
 * analog buttons, and trigger axes for both. Each theory row pairs a sequence of inputs with the
 * expected outputs. The pad, with two buttons and a trigger, is added per test and removed in
 * Dispose.
 */
using System;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

/// <summary>
/// The axis rules: each axis family's output for its control types and modes, frame by frame.
/// </summary>
[Collection("Engine")]
public class AxisTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly InputDevice pad = new InputDevice("Gamepad1");
    private readonly ButtonControl a, b;
    /// <summary>
    /// The analog trigger reports values from 0 to 1.
    /// </summary>
    private readonly AxisControl trigger;

    public AxisTests()
    {
        a = new ButtonControl("buttonSouth", "A", pad);
        b = new ButtonControl("buttonEast", "B", pad);
        trigger = new AxisControl("rightTrigger", "RT", pad, 0f, 1f);
        pad.allControls.AddRange(new InputControl[] { a, b, trigger });
        InputSystem.AddDevice(pad);
    }

    private static ILiveControlMap Map(IAnimatable animatable, params InputControl[] controls)
    {
        ILiveControlMap map = animatable.CreateNewControlMap();
        // Control i becomes binding index i, so the first control is binding 0.
        for (int i = 0; i < controls.Length; i++)
        {
            ControlMapInputProvider_InputSystem provider = new ControlMapInputProvider_InputSystem();
            provider.Initialize();
            provider.RecieveControl(controls[i]);
            map.RecieveInputProvider(provider, i);
        }
        return map;
    }

    /// <summary>
    /// Steps the frame with the buttons given as "ab" (1 pressed) and returns the map's target.
    /// </summary>
    private IAnimatableDriverTarget Press(ILiveControlMap map, string ab)
    {
        // A one-character string leaves B released.
        a.value = ab[0] == '1' ? 1f : 0f;
        b.value = ab.Length > 1 && ab[1] == '1' ? 1f : 0f;
        // Each frame is a quarter second, so a rate of the full range per second moves the target
        // by 0.25 per frame.
        EngineLoop.Step(0.25f);
        return map.GetTarget();
    }

    /// <summary>
    /// In the single-button row, A raises the target to 0.25, then 0.5, and release brings it back
    /// to 0.25. In the two-button row, B raises it 0.25 a frame to 0.75, release returns it 0.25
    /// toward 0.5, A lowers it to 0.25 and both together give 0.5. In the incremental row, a
    /// release holds the value and A drives it to 0, where it stays.
    /// </summary>
    [Theory]
    [InlineData(DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.SingleButtonReturnToNeutral, "10,10,00", new[] { 0.25f, 0.5f, 0.25f })]
    [InlineData(DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.TwoButtonReturnToNeutral, "01,01,01,00,10,11", new[] { 0.25f, 0.5f, 0.75f, 0.5f, 0.25f, 0.5f })]
    [InlineData(DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType.TwoButtonIncremental, "01,00,11,10,10", new[] { 0.25f, 0.25f, 0.25f, 0f, 0f })]
    public void DigitalButtonsMoveAtTheFullRangeRate(DigitalButtomMovementControlAxis_SerializedConfiguration.ControlType type, string presses, float[] expected)
    {
        Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
        ILiveControlMap map = Map(motor, a, b);
        ((DigitalButtomMovementControlAxis_SerializedConfiguration)map.liveControlAxis.GetSerializedConfiguration()).controlType = type;
        // Each comma-separated pair is one frame, read as the movement target after that frame.
        float[] got = presses.Split(',').Select(p => (Press(map, p) as MovementDriverTarget).targetMovement).ToArray();
        // The comparison uses a 0.001 tolerance since the steps are floats.
        Assert.Equal(expected, got, (x, y) => Math.Abs(x - y) < 0.001f);
    }

    [Fact]
    public void DpadAxisMovesAtTheFullRangeRateEachWayAndReturnsToNeutral()
    {
        DpadAxisControl dpadX = new DpadAxisControl("dpadX", "D-Pad X", pad);
        pad.allControls.Add(dpadX);
        ILiveControlMap map = Map(new Motor("Jaw", 9, 1000, 2000, 1000, 1500), dpadX);
        float[] got = new[] { 1f, 1f, 0f, -1f }.Select(v =>
        {
            dpadX.value = v;
            EngineLoop.Step(0.25f);
            return (map.GetTarget() as MovementDriverTarget).targetMovement;
        }).ToArray();
        // Starting from 0.5, +1 reaches 0.75, then is held at 1. A value of 0 returns it 0.25
        // toward neutral, and -1 lowers it to 0.5.
        Assert.Equal(new[] { 0.75f, 1f, 0.75f, 0.5f }, got, (x, y) => Math.Abs(x - y) < 0.001f);
    }

    /// <summary>
    /// Hold follows the button, and inverted hold is its opposite. Toggle flips on each new press:
    /// on, still on while held, on after release, off at the next press.
    /// </summary>
    [Theory]
    [InlineData(false, false, "1,1,0,1", "1101")]
    [InlineData(false, true, "1,1,0,1", "0010")]
    [InlineData(true, false, "1,1,0,1", "1110")]
    public void DigitalButtonHoldsOrTogglesOnOff(bool toggle, bool inverted, string presses, string expected)
    {
        OnOffEvent lamp = new OnOffEvent("Lamp", "lamp");
        ILiveControlMap map = Map(lamp, a);
        DigitalButtonOnOffControlAxis_SerializedConfiguration config = (DigitalButtonOnOffControlAxis_SerializedConfiguration)map.liveControlAxis.GetSerializedConfiguration();
        config.controlType = toggle ? DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Toggle : DigitalButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold;
        config.inverted = inverted;
        string got = string.Concat(presses.Split(',').Select(p => (Press(map, p) as OnOffDriverTarget).on ? "1" : "0"));
        Assert.Equal(expected, got);
    }

    /// <summary>
    /// In hold mode 0.5 reads as off. In the toggle row, the 0.6 after 0.5 does not toggle again,
    /// while the 0.6 after 0.4 turns the event off.
    /// </summary>
    [Theory]
    [InlineData(false, "0.4,0.6,0.5,0.6", "0101")]
    [InlineData(true, "0.6,0.5,0.6,0.4,0.6", "11110")]
    public void AnalogButtonOnOffSwitchesStrictlyAboveTheThreshold(bool toggle, string values, string expected)
    {
        OnOffEvent lamp = new OnOffEvent("Lamp", "lamp");
        ILiveControlMap map = Map(lamp, trigger);
        ((AnalogButtonOnOffControlAxis_SerializedConfiguration)map.liveControlAxis.GetSerializedConfiguration()).controlType = toggle ? AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Toggle : AnalogButtonOnOffControlAxis_SerializedConfiguration.ControlType.Hold;
        string got = string.Concat(values.Split(',').Select(v =>
        {
            trigger.value = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
            EngineLoop.Step(0.02f);
            return (map.GetTarget() as OnOffDriverTarget).on ? "1" : "0";
        }));
        Assert.Equal(expected, got);
    }

    /// <summary>
    /// mode is cast to each configuration's ControlType, so the rows rely on its value order: 0
    /// fires in the press frame, 1 in the release frame and 2 in both.
    /// </summary>
    [Theory]
    [InlineData(false, 0, "0100")]
    [InlineData(false, 1, "0001")]
    [InlineData(false, 2, "0101")]
    [InlineData(true, 0, "0100")]
    [InlineData(true, 1, "0001")]
    [InlineData(true, 2, "0101")]
    public void TriggersFireOnPressReleaseOrBoth(bool analog, int mode, string expected)
    {
        // Pressed frames: released, pressed, pressed, released; the analog one at 0.5 (not above the threshold) and 0.6.
        TriggerEvent pop = new TriggerEvent("Pop", "pop");
        ILiveControlMap map = Map(pop, analog ? trigger : a);
        ILiveControlAxisSerializedConfiguration config = map.liveControlAxis.GetSerializedConfiguration();
        if (analog)
        {
            ((AnalogButtonTriggerControlAxis_SerializedConfiguration)config).controlType = (AnalogButtonTriggerControlAxis_SerializedConfiguration.ControlType)mode;
        }
        else
        {
            ((DigitalButtonTriggerControlAxis_SerializedConfiguration)config).controlType = (DigitalButtonTriggerControlAxis_SerializedConfiguration.ControlType)mode;
        }
        string got = "";
        foreach (char frame in "0110")
        {
            a.value = frame == '1' ? 1f : 0f;
            // Released frames hold the trigger at 0.5, the threshold itself, so only 0.6 counts as
            // pressed.
            trigger.value = frame == '1' ? 0.6f : 0.5f;
            EngineLoop.Step(0.02f);
            // A TriggerDriverTarget appears only in a frame where the trigger fires.
            got += map.GetTarget() is TriggerDriverTarget ? "1" : "0";
        }
        Assert.Equal(expected, got);
    }

    public void Dispose()
    {
        // The pad is removed before the studio is disposed.
        InputSystem.RemoveDevice(pad);
        studio.Dispose();
    }
}
