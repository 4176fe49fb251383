/*
 * Drives ControlSchemeManager end to end with a motor shown through a MotorView, an on/off lamp, a
 * trigger event and a pad whose stick and two buttons drive them. The tests cover creating,
 * duplicating, deleting and JSON round-tripping schemes, and practice reaching the view and a
 * synced board. They also cover recording into keyframes with undo, the add-control and
 * map-settings flows finished by hint buttons, and maps losing and regaining the pad. The
 * constructor adds the pad and parts and steps once. Each test sets its own scheme and clip, and
 * Dispose removes the pad before disposing the studio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

/// <summary>
/// Control schemes managed through ControlSchemeManager, with a gamepad stand-in driving a motor.
/// </summary>
[Collection("Engine")]
public class SchemeTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly Motor motor = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
    /// <summary>
    /// The view's movement value is how the tests see the motor's current target.
    /// </summary>
    private readonly MotorView view = new GameObject("Jaw", typeof(MotorView)).GetComponent<MotorView>();
    private readonly OnOffEvent lamp = new OnOffEvent("Lamp", "lamp");
    private readonly TriggerEvent pop = new TriggerEvent("Pop", "pop");
    private readonly InputDevice pad = new InputDevice("Gamepad1");
    private readonly AxisControl stickX;
    private readonly ButtonControl south, east;

    private ControlSchemeManager Manager => ControlSchemeManager.Instance;

    public SchemeTests()
    {
        stickX = new AxisControl("leftStickX", "Left Stick X", pad, -1f, 1f);
        south = new ButtonControl("buttonSouth", "A", pad);
        east = new ButtonControl("buttonEast", "B", pad);
        pad.allControls.AddRange(new InputControl[] { stickX, south, east });
        InputSystem.AddDevice(pad);
        // Joins the motor to its view so the view follows the motor's target.
        motor.partView = view;
        PartDepot.Instance.parts.AddRange(new Part[] { motor, lamp, pop });
        EngineLoop.Step(0.02f);
    }

    /// <summary>
    /// A movement map of the motor bound to the stick, as adding a control does.
    /// </summary>
    private ILiveControlMap StickMap()
    {
        return Map(motor, stickX);
    }

    private static ILiveControlMap Map(IAnimatable animatable, InputControl control)
    {
        ILiveControlMap map = animatable.CreateNewControlMap();
        ControlMapInputProvider_InputSystem provider = new ControlMapInputProvider_InputSystem();
        provider.Initialize();
        provider.RecieveControl(control);
        // A single control always goes to binding index 0.
        map.RecieveInputProvider(provider, 0);
        return map;
    }

    [Fact]
    public void SchemesAreCreatedDuplicatedActivatedDeletedAndRestoredFromJson()
    {
        // A microphone map, with a media file in the project that its null path must not match.
        Microphone.Plug("Mic", AudioClip.Create("silence", 8000, 1, 8000, false));
        AudioSource source = new GameObject("voice").AddComponent<AudioSource>();
        source.clip = AudioClip.Create("voice", 8000, 1, 8000, false);
        MediaManager.Instance.mediaEffectors.Add(new BotAudioEffector(source, new MediaPath("voice.wav")));
        ILiveControlMap mic = lamp.CreateNewControlMap();
        ControlMapInputProvider_Audio provider = new ControlMapInputProvider_Audio();
        provider.RecieveMicrophone("Mic");
        mic.RecieveInputProvider(provider, 0);
        // Scheme a holds a stick map and a microphone map, with blend in and out set.
        ControlScheme a = Manager.CreateNewControlScheme();
        a.RegisterControlMap(StickMap());
        a.RegisterControlMap(mic);
        a.blendInOut = true;
        // The duplicate becomes active, and creating c afterwards leaves it active.
        ControlScheme b = Manager.DuplicateControlScheme(a);
        ControlScheme c = Manager.CreateNewControlScheme();
        Assert.Same(b, Manager.activeControlScheme);
        // The duplicate gets its own map objects, still driving the same motor.
        Assert.NotSame(a.GetControlMaps(true)[0], b.GetControlMaps(true)[0]);
        Assert.Equal(motor, b.GetControlMaps(true)[0].animatable);

        // Deleting the active scheme makes a active again and leaves a and c, in that order.
        Manager.DeleteControlScheme(b);
        Assert.Same(a, Manager.activeControlScheme);
        Assert.Equal(new[] { a, c }, Manager.controlSchemes);

        // TypeNameHandling.Auto writes type names where the declared type differs, so the maps
        // come back as their own classes.
        JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        string json = JsonConvert.SerializeObject(Manager.controlSchemes, settings);
        List<ControlScheme> restored = JsonConvert.DeserializeObject<List<ControlScheme>>(json, settings);
        // Restoring makes the first scheme active and keeps its settings.
        Manager.RestoreControlSchemes(restored);
        Assert.Same(restored[0], Manager.activeControlScheme);
        Assert.True(restored[0].blendInOut);
        ILiveControlMap map = restored[0].GetControlMaps(true)[0];
        // The stick map reattaches to the pad, which is still plugged in.
        Assert.True(map.DeviceConnected);
        Assert.Equal("Left Stick X [Gamepad1]", map.GetBindingDisplayName(0));
        // The microphone map reports connected both in the deleted duplicate and after restoring.
        Assert.Equal(new[] { true, true }, new[] { b, restored[0] }.Select(s => s.GetControlMaps(true)[1].DeviceConnected));
        // Serialising the restored list again gives the same JSON.
        Assert.Equal(json, JsonConvert.SerializeObject(restored, settings));
        // An input provider saved before it was bound shows no input.
        ControlMapInputProvider_InputSystem unbound = JsonConvert.DeserializeObject<ControlMapInputProvider_InputSystem>("{}");
        unbound.Restore();
        // Restore on a provider that never had a control leaves an empty display name.
        Assert.Equal("", unbound.GetDisplayName());
        Microphone.Unplug("Mic");
    }

    [Fact]
    public void PracticeDrivesMotorOnOffAndTriggerFromGamepadOnViewAndBoard()
    {
        BotTangoSerial.SerialController controller = SerialCommsManager.Instance.GetDefaultController();
        // The parts are registered with the controller the board was set up for, and made live so
        // their targets are sent.
        TestBoard board = AnimationBoards.Synced(controller);
        foreach (EffectorPart part in new EffectorPart[] { motor, lamp, pop })
        {
            part.RegisterWithSerialController(controller);
            part.SetLive(true);
        }
        ControlScheme scheme = Manager.CreateNewControlScheme();
        scheme.RegisterControlMap(StickMap());
        scheme.RegisterControlMap(Map(lamp, south));
        scheme.RegisterControlMap(Map(pop, east));
        Manager.SetActiveControlScheme(scheme);
        BotAnimationClip clip = new BotAnimationClip(30, 60);
        AnimationManager.Instance.SelectAnimationClip(clip);

        // Practice makes the active scheme drive the parts from live input.
        Manager.Practice();
        stickX.value = 1f;
        south.value = 1f;
        // Stick 1 puts the motor at 1, which reaches the board as sCI,9,1000, while south switches
        // the lamp on.
        RunningStudio.Until(() => view.movement == 1f);
        Assert.True((lamp.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on);
        board.WaitFor(raw => raw == "sCI,9,1000");
        board.WaitFor(raw => raw.StartsWith("sCO,lamp,") && raw.EndsWith(",1"));

        // Held still between the 4 decimals that curves keep, the stick sends its line once.
        stickX.value = 0.3333f;
        // A stick value of 0.3333 maps to (0.3333 + 1) / 2 = 0.66665, kept as 0.6667 and sent as
        // 667.
        RunningStudio.Until(() => Math.Abs(view.movement - 0.6667f) < 0.001f);
        board.WaitFor(raw => raw == "sCI,9,667");
        // WaitFor has taken every line up to the 667 one, so any sCI,9 line still in Received
        // after 20 more checks would be a repeat.
        int frames = 0;
        RunningStudio.Until(() => ++frames > 20);
        // Enumerating Received reads it without taking lines out.
        Assert.DoesNotContain(board.Received, raw => raw.StartsWith("sCI,9,"));

        // Within the dead zone the stick is centred; a press of B fires the trigger.
        stickX.value = 0.05f;
        south.value = 0f;
        east.value = 1f;
        // 0.05 lies in the dead zone, so the motor centres at 0.5.
        RunningStudio.Until(() => view.movement == 0.5f);
        Assert.False((lamp.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on);
        board.WaitFor(raw => raw.StartsWith("sCT,pop,"));
        board.Dispose();
    }

    [Fact]
    public void RecordFitsStickInputIntoKeyframesOnANewTrackAsOneUndoStep()
    {
        ControlScheme scheme = Manager.CreateNewControlScheme();
        scheme.RegisterControlMap(StickMap());
        Manager.SetActiveControlScheme(scheme);
        BotAnimationClip clip = new BotAnimationClip(30, 30);
        AnimationManager.Instance.SelectAnimationClip(clip);
        AnimationPlayer player = AnimationManager.Instance.animationPlayer;

        // The stick is already at 1 when recording starts, so the first keyframe sits at movement
        // 1.
        stickX.value = 1f;
        player.StartRecord();
        RunningStudio.Until(() => player.Playing);
        // From frame 15 on, the stick is at -1, movement 0, for the rest of the take.
        RunningStudio.Until(() => player.selectedFrame >= 15);
        stickX.value = -1f;
        RunningStudio.Until(() => !player.Recording);

        MovementAnimationTrack track = clip.GetAnimationTrackForAnimatable(motor) as MovementAnimationTrack;
        List<MovementKeyframe> keys = track.GetAllKeyframes().Cast<MovementKeyframe>().ToList();
        Assert.Equal(1f, keys.First().Movement, 2);
        Assert.Equal(0f, keys.Last().Movement, 2);
        // At least two keyframes are needed to hold both values.
        Assert.True(keys.Count >= 2);

        // One undo removes the whole recorded track, not single keyframes.
        StudioUndo.Instance.Undo();
        Assert.Null(clip.GetAnimationTrackForAnimatable(motor));
    }

    [Fact]
    public void AddControlBindsTheNextInputAndRegistersOnDoneButNotWhenCancelled()
    {
        ControlScheme scheme = Manager.CreateNewControlScheme();
        Manager.SetActiveControlScheme(scheme);
        AnimationManager.Instance.SelectAnimationClip(new BotAnimationClip(30, 30));

        Manager.BeginAddControl(scheme);
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(motor);
        // Auto-detect listens to the pad, and the stick moved to 0.8 between two steps is the
        // control it picks.
        Manager.editInstance.RunAutoDetect(pad);
        EngineLoop.Step(0.02f);
        stickX.value = 0.8f;
        EngineLoop.Step(0.02f);
        // The hint's button confirms the binding and registers the map.
        studio.Events.OfType<JalveVio.Bottango.UI.UIEvent_ShowHint>().Last().onButton();
        ILiveControlMap map = scheme.GetControlMaps(true).Single();
        Assert.Equal("Left Stick X [Gamepad1]", map.GetBindingDisplayName(0));
        Assert.Null(Manager.editInstance);

        // The motor is mapped now, so only the other parts are offered; listening is cancelled.
        Manager.BeginAddControl(scheme);
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(motor);
        // The motor already has a map, so selecting it does not move on from choosing a part.
        Assert.Equal(LiveControlMapEditInstance.EditState.SelectAnimatable, Manager.editInstance.editState);
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(lamp);
        // A null device stops listening, so the button that follows registers nothing new.
        Manager.editInstance.RunAutoDetect(null);
        studio.Events.OfType<JalveVio.Bottango.UI.UIEvent_ShowHint>().Last().onButton();
        Assert.Same(map, scheme.GetControlMaps(true).Single());
    }

    [Fact]
    public void UnpluggingThePadDisconnectsItsMapsAndPluggingItBackRestoresTheirSettings()
    {
        ControlScheme scheme = Manager.CreateNewControlScheme();
        ILiveControlMap map = StickMap();
        scheme.RegisterControlMap(map);
        ((StickMovementControlAxis_SerializedConfiguration)map.liveControlAxis.GetSerializedConfiguration()).inverted = true;
        stickX.value = 1f;
        // With inversion on, a full stick of 1 gives movement 0.
        Assert.Equal(0f, (map.GetTarget() as MovementDriverTarget).targetMovement, 3);

        InputSystem.RemoveDevice(pad);
        Assert.False(map.DeviceConnected);
        // Without the device, the map drops its axis and its target falls back to neutral 0.5.
        Assert.Null(map.liveControlAxis);
        Assert.Equal(0.5f, (map.GetTarget() as MovementDriverTarget).targetMovement);
        InputSystem.AddDevice(pad);
        Assert.True(map.DeviceConnected);
        // Plugging back in restores the axis with its inversion kept.
        Assert.Equal(0f, (map.GetTarget() as MovementDriverTarget).targetMovement, 3);
        // Bound, unplugged, plugged back.
        Assert.Equal(3, studio.Events.OfType<JalveVio.Bottango.UI.UIEvent_ControlMapDeviceConnectionStateChanged>().Count(e => e.map == map));
    }

    [Fact]
    public void TwoTriggersSmoothBothButtons()
    {
        AxisControl left = new AxisControl("leftTrigger", "LT", pad, 0f, 1f), right = new AxisControl("rightTrigger", "RT", pad, 0f, 1f);
        pad.allControls.AddRange(new[] { left, right });
        ILiveControlMap map = Map(motor, left);
        ControlMapInputProvider_InputSystem second = new ControlMapInputProvider_InputSystem();
        second.Initialize();
        second.RecieveControl(right);
        // The right trigger becomes binding 1, beside the left trigger at 0.
        map.RecieveInputProvider(second, 1);
        AnalogButtonMovementControlAxis_SerializedConfiguration config = (AnalogButtonMovementControlAxis_SerializedConfiguration)map.liveControlAxis.GetSerializedConfiguration();
        config.controlType = AnalogButtonMovementControlAxis_SerializedConfiguration.ControlType.TwoAnalogButton;
        // smoothingMaster 0.9 damps each step, so a single 0.02 s frame moves the target only part
        // of the way.
        config.smoothingMaster = 0.9f;

        // A full press of either trigger eases from neutral rather than jumping to its end.
        right.value = 1f;
        EngineLoop.Step(0.02f);
        // Right at full moves the target up from neutral 0.5, but no further than 0.6 in one
        // frame.
        Assert.InRange((map.GetTarget() as MovementDriverTarget).targetMovement, 0.5f, 0.6f);
        left.value = 1f;
        right.value = 0f;
        EngineLoop.Step(0.02f);
        // Swapping the triggers keeps the target within 0.4 to 0.6 for the next frame.
        Assert.InRange((map.GetTarget() as MovementDriverTarget).targetMovement, 0.4f, 0.6f);
    }

    [Fact]
    public void MapSettingsJogThePartFromItsInputUntilDoneThenBackToThePlaytime()
    {
        ControlScheme scheme = Manager.CreateNewControlScheme();
        ILiveControlMap map = StickMap();
        scheme.RegisterControlMap(map);
        Manager.SetActiveControlScheme(scheme);
        BotAnimationClip clip = new BotAnimationClip(30, 30);
        BotAnimationTrack track = motor.CreateNewTrack(clip);
        clip.AddTrack(track);
        // One keyframe at frame 0 holds the motor at 0.8 during playback.
        track.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(track, 0, 0.8f, true) });
        AnimationManager.Instance.SelectAnimationClip(clip);

        stickX.value = 1f;
        // Opening a map's settings jogs the motor from the stick, so the view goes to 1.
        Manager.SettingsMap(map);
        RunningStudio.Until(() => view.movement == 1f);
        Assert.Same(map, studio.Events.OfType<JalveVio.Bottango.UI.UIEvent_ShowControlMapConfiguration>().Last().map);

        // The hint's button finishes the settings, and the view returns to the clip's 0.8.
        studio.Events.OfType<JalveVio.Bottango.UI.UIEvent_ShowHint>().Last().onButton();
        Assert.Null(Manager.editInstance);
        RunningStudio.Until(() => Mathf.Approximately(view.movement, 0.8f));
    }

    public void Dispose()
    {
        InputSystem.RemoveDevice(pad);
        studio.Dispose();
    }
}
