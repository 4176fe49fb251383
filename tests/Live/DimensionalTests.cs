/*
 * Binds pad axes to the maps of a colour light and a pose mixer, where each dimension is a sub map
 * with two binding indexes. The first test checks their targets in practice and the lines a synced
 * board receives. The second checks, without running anything, how overall binding indexes map
 * onto sub maps. The constructor adds a pad with a stick and two triggers and steps once; Dispose
 * removes the pad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

/// <summary>
/// Dimensional maps: a colour light and a pose mixer driven live, one movement sub map a dimension.
/// </summary>
[Collection("Engine")]
public class DimensionalTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly InputDevice pad = new InputDevice("Gamepad1");
    private readonly AxisControl stickX, leftTrigger, rightTrigger;

    public DimensionalTests()
    {
        stickX = new AxisControl("leftStickX", "Left Stick X", pad, -1f, 1f);
        leftTrigger = new AxisControl("leftTrigger", "LT", pad, 0f, 1f);
        rightTrigger = new AxisControl("rightTrigger", "RT", pad, 0f, 1f);
        pad.allControls.AddRange(new InputControl[] { stickX, leftTrigger, rightTrigger });
        InputSystem.AddDevice(pad);
        EngineLoop.Step(0.02f);
    }

    private static void Bind(ILiveControlMap map, InputControl control, int bindingIndex)
    {
        // Each binding gets a fresh, initialised provider for its control and index.
        ControlMapInputProvider_InputSystem provider = new ControlMapInputProvider_InputSystem();
        provider.Initialize();
        provider.RecieveControl(control);
        map.RecieveInputProvider(provider, bindingIndex);
    }

    [Fact]
    public void PracticeDrivesAColourLightAndAPoseMixersDimensions()
    {
        ColorLight eye = new ColorLight("Eye", "eye", Color.black);
        Motor jaw = new Motor("Jaw", 9, 1000, 2000, 1000, 1500), brow = new Motor("Brow", 10, 1000, 2000, 1000, 1500);
        // Each pose drives one motor fully, Open the jaw and Frown the brow, so the mixer has one
        // dimension per pose.
        PoseMixer face = new PoseMixer("Face", new List<TargetPose>
        {
            new TargetPose("Open", new List<IAnimatableDriverTarget> { new MovementDriverTarget(jaw.GetAnimatableDriver(), 1f) }),
            new TargetPose("Frown", new List<IAnimatableDriverTarget> { new MovementDriverTarget(brow.GetAnimatableDriver(), 1f) })
        });
        PartDepot.Instance.parts.AddRange(new Part[] { eye, jaw, brow, face });
        BotTangoSerial.SerialController controller = SerialCommsManager.Instance.GetDefaultController();
        // The parts are registered with the board's controller and made live, so their targets go
        // out to it.
        TestBoard board = AnimationBoards.Synced(controller);
        foreach (EffectorPart part in new EffectorPart[] { eye, jaw, brow })
        {
            part.RegisterWithSerialController(controller);
            part.SetLive(true);
        }
        ILiveControlMap light = eye.CreateNewControlMap(), mixer = face.CreateNewControlMap();
        // Two binding indexes a dimension: red at 0, green at 2, blue at 4.
        Bind(light, stickX, 0);
        Bind(light, leftTrigger, 2);
        Bind(light, rightTrigger, 4);
        // The mixer takes Open from the left trigger at index 0 and Frown from the stick at index
        // 2.
        Bind(mixer, leftTrigger, 0);
        Bind(mixer, stickX, 2);
        ControlScheme scheme = ControlSchemeManager.Instance.CreateNewControlScheme();
        scheme.RegisterControlMap(light);
        scheme.RegisterControlMap(mixer);
        ControlSchemeManager.Instance.SetActiveControlScheme(scheme);
        AnimationManager.Instance.SelectAnimationClip(new BotAnimationClip(30, 60));

        ControlSchemeManager.Instance.Practice();
        stickX.value = 1f;
        leftTrigger.value = 0.5f;
        // Waits until Frown, the mixer's second dimension, reaches 1; the ?. covers frames where
        // the target is not yet dimensional.
        RunningStudio.Until(() => (face.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget)?.targetMovements[1].targetMovement == 1f);
        Assert.Equal(0.5f, (face.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovements[0].targetMovement);
        List<float> rgb = (eye.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovements.Select(t => t.targetMovement).ToList();
        // Stick 1 gives red 1, the left trigger's 0.5 gives green 0.5, and the untouched right
        // trigger leaves blue at 0.
        Assert.Equal(new List<float> { 1f, 0.5f, 0f }, rgb);
        // Colour channels go out on a 0 to 255 scale: green 0.5 becomes 127.5 and is sent as 128.
        board.WaitFor(raw => raw == "sCCI,eye,255,128,0");
        // The brow, built with 10, reaches movement 1 through Frown and is sent as 1000.
        board.WaitFor(raw => raw == "sCI,10,1000");
        board.Dispose();
    }

    [Fact]
    public void BindingIndexesAreTwoADimensionAndCompleteOnlyKeepsTheBoundOnes()
    {
        ColorLight eye = new ColorLight("Eye", "eye", Color.black);
        ControlMap_DimensionalMovement map = (ControlMap_DimensionalMovement)eye.CreateNewControlMap();
        Bind(map, stickX, 0);
        Bind(map, leftTrigger, 4);
        // Counting unbound ones, every dimension lists its first index: 0, 2 and 4. Asked for
        // bound ones only, green at 2 drops out.
        Assert.Equal(new List<int> { 0, 2, 4 }, map.GetAllBindingIndexes(false));
        Assert.Equal(new List<int> { 0, 4 }, map.GetAllBindingIndexes(true));
        // Sub map 2 spans overall indexes 4 and 5, and overall index 4 is its own index 0.
        Assert.Equal(new List<int> { 4, 5 }, map.GetOverallBindingIndexesForSubmap(map.subMaps[2]));
        Assert.Equal("Blue", map.GetBindingDimensionName(4));
        Assert.Same(map.subMaps[2].GetInputProviderAtBindingIndex(0), map.GetInputProviderAtBindingIndex(4));
        // Reports not connected, even though both bound controls sit on the plugged pad, while
        // green has no binding.
        Assert.False(map.DeviceConnected);
    }

    public void Dispose()
    {
        InputSystem.RemoveDevice(pad);
        studio.Dispose();
    }
}
