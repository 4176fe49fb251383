// Stand-in for the Input System's InputAction: reads the value of the control its binding names,
// resolved among the devices present each time it is asked (so a device removed is no control).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public sealed class InputAction : IDisposable
    {
        public string name { get; private set; }
        public bool enabled { get; private set; }

        internal readonly List<InputBinding> bindingList = new List<InputBinding>();

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            if (binding != null)
            {
                bindingList.Add(new InputBinding { path = binding });
            }
        }

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingList.ToArray());

        public ReadOnlyArray<InputControl> controls
        {
            get
            {
                List<InputControl> found = new List<InputControl>();
                foreach (InputBinding binding in bindingList)
                {
                    InputControl control = InputSystem.FindControl(binding.path);
                    if (control != null)
                    {
                        found.Add(control);
                    }
                }
                return new ReadOnlyArray<InputControl>(found.ToArray());
            }
        }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        public void Dispose()
        {
            enabled = false;
        }

        /// <summary>
        /// The value of the first bound control, or default when disabled or unbound.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            ReadOnlyArray<InputControl> found = controls;
            if (!enabled || found.Count == 0)
            {
                return default;
            }
            return (TValue)(object)found[0].value;
        }
    }
}
