using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// Shared definitions for live input, and the interactive rebinding that listens for the next
/// input to bind.
/// </summary>
public static class LiveInputUtilities
{
    /// <summary>
    /// The kind of value a control gives.
    /// </summary>
    public enum ControlValueType
    {
        Invalid,
        Analog,
        SignedAnalog,
        Digital,
        SignedDigital,
        Audio
    }

    /// <summary>
    /// How far a control must move from where it rested for the rebinding to take it.
    /// </summary>
    const float rebindActuation = 0.5f;

    private static Coroutine activeRebind;

    /// <summary>
    /// A button or key is Digital, a d-pad's x or y axis SignedDigital, an axis that can go below 0
    /// is SignedAnalog, any other axis is Analog.
    /// </summary>
    public static ControlValueType GetControlValueTypeForControl(InputControl control)
    {
        if (control is ButtonControl)
        {
            return ControlValueType.Digital;
        }
        if (control is DpadAxisControl)
        {
            return ControlValueType.SignedDigital;
        }
        if (control is AxisControl axis)
        {
            return axis.clampMin < 0 ? ControlValueType.SignedAnalog : ControlValueType.Analog;
        }
        return ControlValueType.Invalid;
    }

    /// <summary>
    /// Listens, each frame, for the first control (of requiredDevice, or of any device when null)
    /// of an allowed type (any when exclusiveTypes is null) that moves from where it rested when
    /// listening began; binds it to the provider and calls onComplete. A new rebind cancels the
    /// one running.
    /// </summary>
    public static void RunRebindingOperation(IControlMapInputProvider inputProvider, List<ControlValueType> exclusiveTypes,
        Action<IControlMapInputProvider> onComplete, InputDevice requiredDevice)
    {
        CancelActiveRebind();
        activeRebind = ControlSchemeManager.Instance.StartCoroutine(ListenForControl(inputProvider as ControlMapInputProvider_InputSystem, exclusiveTypes, onComplete, requiredDevice));
    }

    public static void CancelActiveRebind()
    {
        if (activeRebind != null)
        {
            ControlSchemeManager.Instance.StopCoroutine(activeRebind);
            activeRebind = null;
        }
    }

    private static IEnumerator ListenForControl(ControlMapInputProvider_InputSystem inputProvider, List<ControlValueType> exclusiveTypes,
        Action<IControlMapInputProvider> onComplete, InputDevice requiredDevice)
    {
        Dictionary<InputControl, float> rest = new Dictionary<InputControl, float>();
        while (true)
        {
            foreach (InputDevice device in InputSystem.devices)
            {
                if (requiredDevice != null && device != requiredDevice)
                {
                    continue;
                }
                foreach (InputControl control in device.allControls)
                {
                    if (!rest.ContainsKey(control))
                    {
                        rest[control] = control.value;
                    }
                    else if (Mathf.Abs(control.value - rest[control]) >= rebindActuation
                        && (exclusiveTypes == null || exclusiveTypes.Contains(GetControlValueTypeForControl(control))))
                    {
                        activeRebind = null;
                        inputProvider.RecieveControl(control);
                        onComplete(inputProvider);
                        yield break;
                    }
                }
            }
            yield return null;
        }
    }
}
