/*
 * Keeps an ordered list of controllers. CreateController builds one from a name function and
 * appends it, and InsertController places an existing controller at an index. GetControllers
 * returns a copy, so callers can change their list without changing this one.
 */
using System.Collections.Generic;

namespace BotTangoSerial
{
    public class SerialCoordinator
    {
        private readonly List<SerialController> _controllers = new List<SerialController>();

        public SerialController CreateController(System.Func<string> controllerName)
        {
            Utils.Log($"Creating Controller with name " + controllerName());
            var controller = new SerialController(controllerName);
            _controllers.Add(controller);
            return controller;
        }

        public void InsertController(int index, SerialController controller)
        {
            Utils.Log($"Inserting Controller with name " + controller.Name);
            // Duplicates are not checked, and List.Insert throws for an index greater than the
            // count.
            _controllers.Insert(index, controller);
        }

        public void RemoveController(SerialController controller)
        {
            // Removing a controller that is not in the list throws, so removing the same
            // controller twice fails.
            Utils.AssertThat(_controllers.Contains(controller), "Cannot remove non-present controller");
            Utils.Log($"Removing Controller: " + controller.Name);
            _controllers.Remove(controller);
        }

        public List<SerialController> GetControllers()
        {
            var controllers = new List<SerialController>();
            controllers.AddRange(_controllers);
            return controllers;
        }
    }
}
