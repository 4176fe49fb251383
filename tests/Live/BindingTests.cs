/*
 * Walks the add-control flow for each way of picking an input: a pad axis, an audio track or a
 * microphone, each set on ControlSchemeManager's edit instance. The constructor supplies all three
 * sources: a pad, a silent microphone and an audio effector for voice.wav. Dispose removes the pad
 * and the microphone. The map is registered only when the hint's button is pressed, and the edit
 * instance is gone afterwards.
 */
using System;
using System.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

/// <summary>
/// Adding a control by picking its input directly: a gamepad control, an audio track or a microphone.
/// </summary>
[Collection("Engine")]
public class BindingTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly InputDevice pad = new InputDevice("Gamepad1");

    public BindingTests()
    {
        InputSystem.AddDevice(pad);
        // A one-second silent clip serves as the microphone's input.
        Microphone.Plug("Mic", AudioClip.Create("silence", 8000, 1, 8000, false));
        AudioSource source = new GameObject("voice").AddComponent<AudioSource>();
        source.clip = AudioClip.Create("voice", 8000, 1, 8000, false);
        // The track route needs voice.wav listed among the media effectors.
        MediaManager.Instance.mediaEffectors.Add(new BotAudioEffector(source, new MediaPath("voice.wav")));
    }

    [Theory]
    [InlineData("control", "Left Stick X [Gamepad1]")]
    [InlineData("track", "Audio Track: voice.wav")]
    [InlineData("microphone", "Microphone: Mic")]
    public void PickingAnInputBindsTheNewMapAndDoneRegistersIt(string route, string bound)
    {
        Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
        AxisControl stickX = new AxisControl("leftStickX", "Left Stick X", pad, -1f, 1f);
        pad.allControls.Add(stickX);
        PartDepot.Instance.parts.Add(motor);
        EngineLoop.Step(0.02f);
        ControlScheme scheme = ControlSchemeManager.Instance.CreateNewControlScheme();
        ControlSchemeManager.Instance.SetActiveControlScheme(scheme);
        AnimationManager.Instance.SelectAnimationClip(new BotAnimationClip(30, 30));

        ControlSchemeManager.Instance.BeginAddControl(scheme);
        // Selecting the motor after BeginAddControl makes it the part the new map drives.
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(motor);
        LiveControlMapEditInstance edit = ControlSchemeManager.Instance.editInstance;
        if (route == "control")
        {
            edit.DirectSetInputControlOnMap(stickX);
        }
        else if (route == "track")
        {
            edit.SetAudioMediaPathOnMap(new MediaPath("voice.wav"));
        }
        else
        {
            edit.SetMicrophoneDeviceOnMap("Mic");
        }
        // Picking the input alone registers nothing.
        Assert.Empty(scheme.GetControlMaps(true));
        // Pressing the latest hint's button finishes the flow.
        studio.Events.OfType<JalveVio.Bottango.UI.UIEvent_ShowHint>().Last().onButton();

        ILiveControlMap map = scheme.GetControlMaps(true).Single();
        // Each route names its binding its own way, as the row's expected text shows.
        Assert.Equal(bound, map.GetBindingDisplayName(0));
        Assert.True(map.DeviceConnected);
        Assert.Null(ControlSchemeManager.Instance.editInstance);
    }

    public void Dispose()
    {
        InputSystem.RemoveDevice(pad);
        Microphone.Unplug("Mic");
        studio.Dispose();
    }
}
