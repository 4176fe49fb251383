/*
 * Hosts the hardware panel with three mutually exclusive tabs: status, configure and log. Each tab
 * has a tab button, a content group and a nose object, and each Set method turns on one tab's
 * three objects and turns off the other two tabs'. Configure opens on the status tab and then
 * configures each sub-menu, with the driver details showing the default controller.
 * CreateController adds a new driver, selects it and records the creation for undo.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class HardwareMenu : BaseMenu
{
    [SerializeField] HardwareMenuPortsList portsList;
    [SerializeField] HardwareMenuDriversList driversList;
    [SerializeField] HardwareMenuDriverDetails driverDetails;
    [SerializeField] HardwareStatusMenu statusMenu;
    [SerializeField] HardwareLogMenu driverLogMenu;

    [SerializeField] GameObject statusGroup;
    [SerializeField] GameObject configureGroup;
    [SerializeField] GameObject logGroup;

    [SerializeField] ModeTab statusTab;
    [SerializeField] ModeTab configureTab;
    [SerializeField] ModeTab logTab;

    [SerializeField] GameObject configureNose;
    [SerializeField] GameObject logNose;
    [SerializeField] GameObject statusNose;

    public override void Configure()
    {
        base.Configure();

        // SetStatus runs before statusMenu.Configure, so its Rebuild call reaches the status menu
        // before that menu is configured.
        SetStatus();

        statusMenu.Configure();
        portsList.Configure();
        driversList.Configure();

        driverDetails.Configure(SerialCommsManager.Instance.GetDefaultController());
                
        driverLogMenu.Configure();
    }

    /// <summary>
    /// Forwards to the log menu so its event responder is removed; the base OnDestroy is not
    /// called.
    /// </summary>
    public override void OnDestroy()
    {
        driverLogMenu.OnDestroy();
    }

    public void CreateController()
    {
        BotTangoSerial.SerialController newController = SerialCommsManager.Instance.CreateController("New Driver");
        // The selection event lets driver cells and other listeners highlight the new controller.
        EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(newController));
        // The undo command stores the controller's index in the full controller list at the time
        // it was created.
        ControllerCreatedCommandState createdCommand = new ControllerCreatedCommandState(newController, SerialCommsManager.Instance.GetAllControllers().IndexOf(newController));
        StudioUndo.Instance.RegisterCommandState(createdCommand);
    }


    public void SetStatus()
    {
        configureTab.SetActive(false);
        configureGroup.SetActive(false);
        configureNose.SetActive(false);

        logTab.SetActive(false);
        logGroup.SetActive(false);
        logNose.SetActive(false);

        statusTab.SetActive(true);
        statusGroup.SetActive(true);
        statusNose.SetActive(true);


        // Only the status tab rebuilds its content when it is shown.
        statusMenu.Rebuild();
    }

    public void SetConfigure()
    {
        configureTab.SetActive(true);
        configureGroup.SetActive(true);
        configureNose.SetActive(true);

        logTab.SetActive(false);
        logGroup.SetActive(false);
        logNose.SetActive(false);

        statusTab.SetActive(false);
        statusGroup.SetActive(false);
        statusNose.SetActive(false);
    }

    public void SetLog()
    {
        configureTab.SetActive(false);
        configureGroup.SetActive(false);
        configureNose.SetActive(false);

        logTab.SetActive(true);
        logGroup.SetActive(true);
        logNose.SetActive(true);

        statusTab.SetActive(false);
        statusGroup.SetActive(false);
        statusNose.SetActive(false);
    }
}
