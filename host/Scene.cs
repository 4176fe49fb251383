// The program's scene, as loading it in the engine would build it: the managers' objects, in the
// order the scripts need them, the hardware menu's objects, and their serialized fields.
using System;
using System.Collections.Generic;
using System.Reflection;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
    public static HardwareMenu hardwareMenu;
    public static PoseMixerPanel poseMixerPanel;

    public static void Load()
    {
        // The managers are created first and in this order, since later scripts reach them through
        // their Instance properties. ControllerStatusIndicator's Awake, for one, calls
        // EventsManager.Instance.
        new GameObject("EventsManager", typeof(EventsManager));
        new GameObject("LogManager", typeof(LogManager));
        new GameObject("DelayedCallManager", typeof(DelayedCallManager));
        new GameObject("ProjectDefaults", typeof(ProjectDefaults));
        new GameObject("APIManager", typeof(APIManager));
        new GameObject("SerialCommsManager", typeof(SerialCommsManager));
        new GameObject("StudioUndo", typeof(StudioUndo));
        new GameObject("MediaManager", typeof(MediaManager));
        new GameObject("HardwareArduinoLoader", typeof(HardwareArduinoLoader));
        new GameObject("StudioSelectionManager", typeof(StudioSelectionManager));
        // The part view templates are filled in as soon as the depot exists, before the managers
        // that follow it are created.
        LoadPartViews(new GameObject("PartDepot").AddComponent<PartDepot>());
        new GameObject("EventsDispatcherManager", typeof(EventsDispatcherManager));
        new GameObject("AnimationManager", typeof(AnimationManager));
        new GameObject("ControlSchemeManager", typeof(ControlSchemeManager));
        new GameObject("MovementManager", typeof(MovementManager));
        // Kept in a static field so that NewProject can configure the menu once a project is open.
        hardwareMenu = LoadHardwareMenu();
        Timeline.Load();
        poseMixerPanel = LoadPoseMixerPanel();
    }

    /// <summary>
    /// The pose mixer's panel and its inactive row template, 300 by 30: the row's details, which
    /// take a press, and on their right a 200 wide slider, whose presses and releases begin and
    /// complete a slide; the pose's name in its colour, the value, and a selection highlight with
    /// its Show and Hide states.
    /// </summary>
    private static PoseMixerPanel LoadPoseMixerPanel()
    {
        var panel = Timeline.UI("PoseMixerPanel", null, 300f, 30f).AddComponent<PoseMixerPanel>();
        GameObject details = Timeline.UI("PoseMixerViewSubcell", panel.transform, 300f, 30f);
        // Deactivated before any component is added, so the template's scripts do not run Awake
        // until a copy is activated. Everything created under it is also inactive in the
        // hierarchy.
        details.SetActive(false);
        details.AddComponent<Image>();
        details.AddComponent<EventTrigger>();
        var row = details.AddComponent<PoseMixerViewSubcell>();
        GameObject slider = Timeline.UI("Slider", row.transform, 200f, 20f);
        (slider.transform as RectTransform).anchoredPosition = new Vector2(50f, 0f);
        slider.AddComponent<Image>();
        slider.AddComponent<EventTrigger>();
        // Set writes the serialized fields by reflection, so these names must match the fields of
        // the scripts exactly.
        Set(row, "slider", slider.AddComponent<Slider>());
        var name = Child<TextMeshProUGUI>(row.gameObject, "Name");
        Set(row, "nameText", name);
        Set(row, "valueText", Child<TextMeshProUGUI>(row.gameObject, "Value"));
        var selection = Child<TweenedTransitionableObject>(row.gameObject, "Selection");
        // The Show and Hide children are the states the selection tween moves between.
        Child(selection.gameObject, "Show");
        Child(selection.gameObject, "Hide");
        Set(row, "selectionTween", selection);
        // The pose's colour reaches the name text through this modifier, which points back at that
        // text.
        var colorModifier = name.gameObject.AddComponent<ColorModifier>();
        Set(colorModifier, "graphic", name);
        Set(row, "colorModifiers", new List<ColorModifier> { colorModifier });
        Set(panel, "subcellTemplate", row);
        return panel;
    }

    /// <summary>
    /// Opens a new, empty project, as the program does at start, and opens the hardware menu on it.
    /// </summary>
    public static void NewProject()
    {
        EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
        hardwareMenu.Configure();
    }

    /// <summary>
    /// The hardware menu, closed: its tabs, its status, configure and log groups, and the inactive
    /// templates of its lines and cells.
    /// </summary>
    private static HardwareMenu LoadHardwareMenu()
    {
        var root = new GameObject("HardwareMenu");
        // The root is inactive before HardwareMenu is added, so the menu starts closed and none of
        // its scripts wake until it is opened.
        root.SetActive(false);
        var menu = root.AddComponent<HardwareMenu>();
        var groups = new Dictionary<string, GameObject>();
        // Field names are built from the mode, e.g. "statusTab", "statusNose", "statusGroup". Each
        // one must exist on its target, or Set throws.
        foreach (string mode in new[] { "status", "configure", "log" })
        {
            var tab = Child<ModeTab>(root, mode + "Tab");
            Set(tab, "activeHighlight", Child(tab.gameObject, "Highlight"));
            Set(menu, mode + "Tab", tab);
            Set(menu, mode + "Nose", Child(root, mode + "Nose"));
            groups[mode] = Child(root, mode + "Group");
            Set(menu, mode + "Group", groups[mode]);
        }

        var statusMenu = Child<HardwareStatusMenu>(groups["status"], "StatusMenu");
        Set(statusMenu, "lineTemplate", Template<TextMeshProUGUI>(statusMenu.gameObject, "Line"));
        Set(menu, "statusMenu", statusMenu);

        var portsList = Child<HardwareMenuPortsList>(groups["configure"], "PortsList");
        Set(portsList, "portTemplate", Template<TextMeshProUGUI>(portsList.gameObject, "Port"));
        Set(menu, "portsList", portsList);

        var driversList = Child<HardwareMenuDriversList>(groups["configure"], "DriversList");
        var driverCell = Template<HardwareMenuDriverCell>(driversList.gameObject, "DriverCell");
        driverCell.controllerName = Child<TextMeshProUGUI>(driverCell.gameObject, "Name");
        driverCell.selectedTransition = Child<TransitionableObject>(driverCell.gameObject, "SelectedTransition");
        Child(driverCell.selectedTransition.gameObject, "selected");
        Child(driverCell.selectedTransition.gameObject, "unselected");
        driverCell.controllerStatusIndicator = Child<ControllerStatusIndicator>(driverCell.gameObject, "StatusIndicator");
        // One child per enum value, named by its ToString. ControllerStatusIndicator transitions
        // to states with exactly these names.
        foreach (StatusIndicatiorColor color in Enum.GetValues<StatusIndicatiorColor>())
        {
            Child(driverCell.controllerStatusIndicator.gameObject, color.ToString());
        }
        Set(driversList, "driverCellTemplate", driverCell);
        Set(driversList, "content", Child(driversList.gameObject, "Content").transform);
        Set(menu, "driversList", driversList);

        var driverDetails = Child<HardwareMenuDriverDetails>(groups["configure"], "DriverDetails");
        // Each child is named after the field it fills.
        foreach (string field in new[] { "nameField", "pathField", "baudRateField", "networkPortField" })
        {
            Set(driverDetails, field, Child<TextMeshProUGUI>(driverDetails.gameObject, field));
        }
        Set(menu, "driverDetails", driverDetails);

        var logMenu = Child<HardwareLogMenu>(groups["log"], "LogMenu");
        Set(logMenu, "scrollRect", logMenu.gameObject.AddComponent<ScrollRect>());
        Set(logMenu, "truncatedMessage", Child(logMenu.gameObject, "TruncatedMessage"));
        var logCell = Template<HardwareLogCell>(Child(logMenu.gameObject, "Content"), "LogCell");
        Set(logCell, "text", Child<TextMeshProUGUI>(logCell.gameObject, "Text"));
        // Each key builds two field names on the log cell, e.g. "err" gives "errColor" and
        // "errImage".
        var colors = new Dictionary<string, Color>
        {
            ["log"] = Color.white,
            ["err"] = new Color(1f, 0.3f, 0.3f),
            ["in"] = new Color(0.4f, 1f, 0.4f),
            ["out"] = new Color(0.4f, 0.7f, 1f),
            ["warn"] = new Color(1f, 0.8f, 0.2f),
        };
        foreach (KeyValuePair<string, Color> type in colors)
        {
            Set(logCell, type.Key + "Color", type.Value);
            GameObject image = Child(logCell.gameObject, type.Key + "Image");
            // Every type's image starts hidden.
            image.SetActive(false);
            Set(logCell, type.Key + "Image", image);
        }
        Set(logMenu, "driverLogCellTemplate", logCell);
        Set(menu, "driverLogMenu", logMenu);
        return menu;
    }

    /// <summary>
    /// The inactive templates of the part views, each with its model parent and material.
    /// </summary>
    private static void LoadPartViews(PartDepot depot)
    {
        // Both structure view templates share this one material.
        var structureMaterial = new Material();
        depot.viewTemplates[typeof(Structure)] = PartViewTemplate<StrctureEmptyPointView>(depot, structureMaterial);
        depot.viewTemplates[typeof(StructureSphere)] = PartViewTemplate<StructureSphereView>(depot, structureMaterial);
        // The motor view gets no model parent or material here.
        depot.viewTemplates[typeof(Motor)] = Template<MotorView>(depot.gameObject, "MotorView");
        var referenceMediaView = Template<ReferenceMediaView>(depot.gameObject, "ReferenceMediaView");
        referenceMediaView.modelParent = Child(referenceMediaView.gameObject, "Model");
        depot.viewTemplates[typeof(ReferenceMedia)] = referenceMediaView;
        GameObject prefabs = Child(depot.gameObject, "Prefabs");
        // The holder is inactive, so the model under it stays dormant and serves as a prefab.
        prefabs.SetActive(false);
        depot.referenceMediaModelPrefab = LoadReferenceMediaModel(prefabs);
    }

    /// <summary>
    /// The reference media model, kept under an inactive holder as a prefab: a billboard with a
    /// canvas, the image that shows the video, and a selection highlight with its Show and Hide states.
    /// </summary>
    private static GameObject LoadReferenceMediaModel(GameObject holder)
    {
        var model = Child<ReferenceMediaViewPrefab>(holder, "ReferenceMediaModel");
        Set(model, "billboard", model.gameObject.AddComponent<StudioBillboard>());
        // The RectTransform is requested at construction, so the Canvas and the RawImage sit on a
        // RectTransform rather than a plain Transform.
        var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
        canvas.transform.SetParent(model.transform, false);
        Set(model, "canvas", canvas);
        var image = new GameObject("Image", typeof(RectTransform)).AddComponent<RawImage>();
        image.transform.SetParent(canvas.transform, false);
        Set(model, "image", image);
        var selection = Template<TransitionableObject>(model.gameObject, "Selection");
        Child(selection.gameObject, "Show");
        Child(selection.gameObject, "Hide");
        Set(model, "selection", selection);
        return model.gameObject;
    }

    private static T PartViewTemplate<T>(PartDepot depot, Material material) where T : StructureView
    {
        // The template is named after its type, e.g. "StructureSphereView".
        T view = Template<T>(depot.gameObject, typeof(T).Name);
        view.modelParent = Child(view.gameObject, "Model");
        Set(view, "mat", material);
        return view;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // worldPositionStays is false, so the child keeps its local position, rotation and scale
        // under the parent.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    private static T Template<T>(GameObject parent, string name) where T : Component
    {
        T template = Child<T>(parent, name);
        // Deactivated only after the component is added. Under an active parent the component's
        // Awake has already run; under an inactive parent it waits until activation.
        template.gameObject.SetActive(false);
        return template;
    }

    /// <summary>
    /// Sets a serialized field, as loading the scene does.
    /// </summary>
    private static void Set(Component target, string field, object value)
    {
        // Public and non-public instance fields are found, but not private fields declared in a
        // base class. If the name is not found, GetField returns null and SetValue throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
