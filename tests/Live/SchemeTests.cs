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
    private readonly InputDevice pad = new InputDevice("Gamepad1");
    private readonly AxisControl stickX;

    private ControlSchemeManager Manager => ControlSchemeManager.Instance;

    public SchemeTests()
    {
        stickX = new AxisControl("leftStickX", "Left Stick X", pad, -1f, 1f);
        pad.allControls.Add(stickX);
        InputSystem.AddDevice(pad);
        PartDepot.Instance.parts.Add(motor);
        EngineLoop.Step(0.02f);
    }

    /// <summary>
    /// A movement map of the motor bound to the stick, as adding a control does.
    /// </summary>
    private ILiveControlMap StickMap()
    {
        ILiveControlMap map = motor.CreateNewControlMap();
        ControlMapInputProvider_InputSystem provider = new ControlMapInputProvider_InputSystem();
        provider.Initialize();
        provider.RecieveControl(stickX);
        map.RecieveInputProvider(provider, 0);
        return map;
    }

    [Fact]
    public void SchemesAreCreatedDuplicatedActivatedDeletedAndRestoredFromJson()
    {
        ControlScheme a = Manager.CreateNewControlScheme();
        a.RegisterControlMap(StickMap());
        a.blendInOut = true;
        ControlScheme b = Manager.DuplicateControlScheme(a);
        ControlScheme c = Manager.CreateNewControlScheme();
        Assert.Same(b, Manager.activeControlScheme);
        Assert.NotSame(a.GetControlMaps(true)[0], b.GetControlMaps(true)[0]);
        Assert.Equal(motor, b.GetControlMaps(true)[0].animatable);

        Manager.DeleteControlScheme(b);
        Assert.Same(a, Manager.activeControlScheme);
        Assert.Equal(new[] { a, c }, Manager.controlSchemes);

        JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        string json = JsonConvert.SerializeObject(Manager.controlSchemes, settings);
        List<ControlScheme> restored = JsonConvert.DeserializeObject<List<ControlScheme>>(json, settings);
        Manager.RestoreControlSchemes(restored);
        Assert.Same(restored[0], Manager.activeControlScheme);
        Assert.True(restored[0].blendInOut);
        ILiveControlMap map = restored[0].GetControlMaps(true).Single();
        Assert.True(map.DeviceConnected);
        Assert.Equal("Left Stick X [Gamepad1]", map.GetBindingDisplayName(0));
        Assert.Equal(json, JsonConvert.SerializeObject(restored, settings));
    }

    public void Dispose()
    {
        InputSystem.RemoveDevice(pad);
        studio.Dispose();
    }
}
