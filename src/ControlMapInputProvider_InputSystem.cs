/*
 * Wraps one Unity Input System InputAction bound to a single control path and reads it as a float,
 * with optional smoothing. Only the binding path string is serialized. Restore, which Clone also
 * calls, rebuilds the action from that path, while Initialize creates an unbound action.
 * RecieveControl replaces any existing binding with the given control, and RefreshBinding copies
 * the resolved path back into the serialized field. Enable must run before the action yields
 * values, and Dispose disables and releases it.
 */
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;

public class ControlMapInputProvider_InputSystem : IControlMapInputProvider
{
    /// <summary>
    /// Ramp bounds handed to InputSmoother: each x component applies at smoothingMaster 1 and each
    /// y component as smoothingMaster nears 0, because the smoother lerps with 1 - smoothingMaster.
    /// </summary>
    public static readonly Vector2 rampRangeMin = new Vector2(0.02f, 10f);
    public static readonly Vector2 rampRangeMax = new Vector2(1f, 50f);
    public static readonly Vector2 rampChangeRate = new Vector2(3f, 125f);

    [JsonProperty]
    public string binding;

    [JsonIgnore]
    public InputAction inputAction;
    [JsonIgnore]
    private InputSmoother smoother;

    public IControlMapInputProvider Clone()
    {
        var cloned = new ControlMapInputProvider_InputSystem();
        cloned.binding = binding;
        cloned.Restore();
        return cloned;
    }

    /// <summary>
    /// A binding can exist and still resolve to zero controls when its device is absent, so a
    /// provider counts as connected only once a real control is resolved.
    /// </summary>
    public bool Connected()
    {
        if (inputAction == null)
        {
            return false;
        }
        if (inputAction.controls.Count == 0)
        {
            return false;
        }
        return true;
    }

    public void Disable()
    {
        if (inputAction != null)
        {
            if (inputAction.enabled)
            {
                inputAction.Disable();
            }
        }
    }

    public void Dispose()
    {
        if (inputAction != null)
        {
            inputAction.Disable();
            inputAction.Dispose();
        }
    }
    public void Enable()
    {
        if (inputAction != null)
        {
            if (!inputAction.enabled)
            {
                inputAction.Enable();
            }
        }
    }

    public string GetDisplayName()
    {
        if (Connected())
        {
            var displayString = inputAction.controls[0].path;
            // The class keeps letters, digits and the ASCII range from space to '/', so characters
            // such as angle brackets and backslashes are removed from the control path.
            displayString = new Regex("[^a-zA-Z0-9 -/]").Replace(displayString, "");
            while (displayString.Length > 0 && (displayString[0] == '/' || displayString[0] == '\\'))
            {
                displayString = displayString.Remove(0, 1);
            }

            // Takes the parent directory over and over until none is left, which leaves only the
            // first path segment. Example: "Keyboard/space" becomes "Keyboard", then the parent is
            // empty and the loop stops, so the result is the control's display name followed by "
            // [Keyboard]".
            while (true)
            {
                var newPath = System.IO.Path.GetDirectoryName(displayString);
                if (String.IsNullOrEmpty(newPath))
                {
                    break;
                }
                displayString = newPath;
            }
            return inputAction.controls[0].displayName + " [" + displayString + "]";
        }
        else
        {
            // A provider not bound yet has no path to show.
            return inputAction.bindings.Count == 0 ? string.Empty : InputControlPath.ToHumanReadableString(inputAction.bindings[0].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        }
    }

    public void Initialize()
    {
        // The last argument sets the action's expected control type to "Axis". No binding is
        // given, so the action starts unbound.
        inputAction = new InputAction("Generic Action", InputActionType.Value, null, default, default, "Axis");
        smoother = new InputSmoother();
    }

    public void Restore()
    {
        // A null or empty saved path gives the same unbound action that Initialize creates.
        if (binding == string.Empty || binding == null)
        {
            inputAction = new InputAction("Generic Action", InputActionType.Value, null, default, default, "Axis");
        }
        else
        {
            inputAction = new InputAction("Generic Action", InputActionType.Value, binding, default, default, "Axis");

        }
        smoother = new InputSmoother();
    }

    /// <summary>
    /// An action that already has a binding is disabled, disposed and replaced, so the provider
    /// never holds more than one binding. The new action starts disabled until Enable is called.
    /// </summary>
    public void RecieveControl(InputControl control)
    {
        if (inputAction.bindings.Count > 0)
        {
            inputAction.Disable();
            inputAction.Dispose();
            inputAction = new InputAction("Generic Action", InputActionType.Value, null, default, default, "Axis");
        }
        inputAction.AddBinding(control);
        RefreshBinding();
    }
    public void RefreshBinding()
    {
        // Expects at least one binding and always reads the first.
        binding = inputAction.bindings[0].effectivePath;
    }

    public float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null)
    {
        if (!Connected())
        {
            return 0f;
        }


        // Smoothing runs only with an InputSystemProcessingConfig. A null config or one of any
        // other type returns the raw value, and in that case the smoother's state is not updated.
        if (processingConfig != null && processingConfig is InputSystemProcessingConfig)
        {
            return smoother.Update(inputAction.ReadValue<float>(),
                (processingConfig as InputSystemProcessingConfig).smoothingMaster,
                rampChangeRate, rampRangeMin, rampRangeMax,
                (processingConfig as InputSystemProcessingConfig).smoothingClampRange);
        }
        return inputAction.ReadValue<float>();
    }


    public void InitializeForRecordingWillBegin(float? expectedRecordingTime)
    {
        //no op
    }

    public void FinalizeAtRecordingEnd()
    {
        //no op
    }

    public LiveInputUtilities.ControlValueType GetControlValueType()
    {
        // An unbound action or an absent device gives Invalid, which the control-map axis
        // selection does not accept.
        if (inputAction == null || inputAction.controls.Count == 0)
        {
            return LiveInputUtilities.ControlValueType.Invalid;
        }
        return LiveInputUtilities.GetControlValueTypeForControl(inputAction.controls[0]);
    }
}
