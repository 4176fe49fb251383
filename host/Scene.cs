// The program's scene, as loading it in the engine would build it: the managers' objects, in the
// order the scripts need them, and their serialized fields.
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public static class Scene
{
    public static void Load()
    {
        new GameObject("EventsManager", typeof(EventsManager));
        new GameObject("LogManager", typeof(LogManager));
        new GameObject("ProjectDefaults", typeof(ProjectDefaults));
        new GameObject("APIManager", typeof(APIManager));
        new GameObject("SerialCommsManager", typeof(SerialCommsManager));
        new GameObject("StudioUndo", typeof(StudioUndo));
        new GameObject("StudioSelectionManager", typeof(StudioSelectionManager));
        new GameObject("PartDepot", typeof(PartDepot));
        new GameObject("AnimationManager", typeof(AnimationManager));
        new GameObject("MovementManager", typeof(MovementManager));
    }

    /// <summary>
    /// Opens a new, empty project, as the program does at start.
    /// </summary>
    public static void NewProject()
    {
        EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
    }
}
