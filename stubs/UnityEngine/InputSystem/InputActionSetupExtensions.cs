// Stand-in for the Input System's InputActionSetupExtensions: adding a binding to an action.
namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
        public struct BindingSyntax
        {
        }

        public static BindingSyntax AddBinding(this InputAction action, InputControl control)
        {
            action.bindingList.Add(new InputBinding { path = control.path });
            return new BindingSyntax();
        }
    }
}
