/*
 * Keeps the set of hardware-driver controllers, each paired in controllerMetaData with a
 * SerialControllerMetaData, and opens each over a serial port or a network port while the master
 * live switch is on. A coroutine retries unstarted controllers every searchInterval seconds and
 * stops connected serial controllers whose port has vanished. Handshake and error callbacks hand
 * their metadata and status changes to serialTimeEvents as closures, which Update runs on the main
 * thread, and each closure first checks the controller is still mapped. Every status change passes
 * through UpdateStatus, which raises a UI event. A stopped controller and its port stay listed as
 * stopping until OnControllerStopped, which blocks reopening them. InitAsNew or InitAsRestore must
 * run before anything that reads controllerMetaData.
 */
using BotTangoSerial;
using BottangoCore.MediaControl;
using BottangoCore.Path;
using DG.Tweening;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Receives the serial library's callbacks through ISerialControllerCallbacks, passing itself to
/// each controller.Start, and receives new-project events through IEventResponder.
/// </summary>
public class SerialCommsManager : MonoBehaviour, IEventResponder, ISerialControllerCallbacks
{
    /// <summary>
    /// Sent to controller.Start as the driver version for serial controllers;
    /// NETWORK_DRIVER_VERSION is the one sent for networked controllers.
    /// </summary>
    public const string DRIVER_VERSION = "0.5.3a";
    public const string NETWORK_DRIVER_VERSION = "0.5.3a";

    #region SingeltonPatter
    private static SerialCommsManager _instance;
    /// <summary>
    /// Looks the component up in the scene on first use, and again whenever the cached reference
    /// compares equal to null, which in Unity includes a destroyed object.
    /// </summary>
    public static SerialCommsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<SerialCommsManager>();
            }
            return _instance;
        }
    }

    #endregion

    /// <summary>
    /// Seconds AttemptStartControllers waits before each pass; at 0.5 an unstarted controller is
    /// retried about twice a second.
    /// </summary>
    [SerializeField]
    private float searchInterval = 0.5f;



    /// <summary>
    /// Master switch: only SetLive raises the UI event for it, while Clear and the Init methods
    /// also force it false without an event.
    /// </summary>
    public bool live { get; private set; }

    private SerialCoordinator serialCoordinator;
    /// <summary>
    /// Null until InitAsNew, Clear or InitAsRestore assigns it. Most methods index it directly, so
    /// every controller in the coordinator needs an entry or the lookup throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<SerialController, SerialControllerMetaData> controllerMetaData { get; private set; }

    private Coroutine searchCoroutine;

    /// <summary>
    /// Work to run on the main thread, filled from callbacks and the logger and drained by Update.
    /// Clear swaps in a new queue, dropping whatever was pending.
    /// </summary>
    private ConcurrentQueue<System.Action> serialTimeEvents = new ConcurrentQueue<System.Action>();

    /// <summary>
    /// Changed on the main thread and by OnControllerStopped on driver threads, so both lists are
    /// used under a lock on stoppingControllers.
    /// </summary>
    private List<SerialController> stoppingControllers = new List<SerialController>();
    /// <summary>
    /// Port names captured when a stop began, so a different controller that finds the same port
    /// also waits for the close to finish.
    /// </summary>
    private List<string> stoppingPorts = new List<string>();

    /// <summary>
    /// Set by Clear so errors from controllers being torn down raise no status change or modal;
    /// InitAsNew and InitAsRestore clear it.
    /// </summary>
    private bool supressErrors = false;

    /// <summary>
    /// Log lines from the serial library go through serialTimeEvents so LogManager is called from
    /// Update; it reads the manager's current queue field, so it keeps working after Clear replaces
    /// the queue.
    /// </summary>
    public class UnityLogger : BotTangoSerial.ILogger
    {
        private SerialCommsManager commsManager;

        public void log(string msg)
        {
            commsManager.serialTimeEvents.Enqueue(() => LogManager.Instance.Log(msg));
        }

        public UnityLogger(SerialCommsManager commsManager)
        {
            this.commsManager = commsManager;
        }
    }

    /// <summary>
    /// Library setup comes before any controller exists, and the coordinator is created once and
    /// kept across Clear. Registering as a responder is what lets a new-project event reach
    /// HandleEvent and call InitAsNew.
    /// </summary>
    private void Awake()
    {
        SerialLibrary.Setup(new UnityLogger(this), SerialMode.REAL);
        if (serialCoordinator == null)
        {
            serialCoordinator = new SerialCoordinator();
        }

        Utils.Log("Comms Manager Alive");
        EventsManager.Instance.RegisterResponder(this, true);
    }

    /// <summary>
    /// Order matters: errors are suppressed first, the coroutine ends so it cannot reopen anything,
    /// controllers are stopped while their metadata still exists, and only then are they removed
    /// from the coordinator and the map replaced. live is reset without an event.
    /// </summary>
    public void Clear()
    {
        supressErrors = true;
        if (searchCoroutine != null)
        {
            StopCoroutine(searchCoroutine);
            searchCoroutine = null;
        }

        Utils.Log("Comms Manager Cleared");
        StopAll();
        foreach (SerialController controller in GetAllControllers())
        {
            serialCoordinator.RemoveController(controller);
        }

        controllerMetaData = new Dictionary<SerialController, SerialControllerMetaData>();
        live = false;
        serialTimeEvents = new ConcurrentQueue<System.Action>();
    }



    /// <summary>
    /// StopImmediate skips StopController, so the stopping lists, metadata and motor sync state are
    /// left untouched while the object goes away.
    /// </summary>
    private void OnDestroy()
    {
        Utils.Log("Comms Manager Destroyed");
        StopAllImmediate();
    }

    /// <summary>
    /// Each stop goes through StopController, so ports become stopping and motors unsynchronized.
    /// </summary>
    private void StopAll()
    {
        Utils.Log("Stop all controllers");
        if (serialCoordinator != null)
        {
            foreach (SerialController controller in serialCoordinator.GetControllers())
            {
                StopController(controller);
            }
        }
    }

    private void StopAllImmediate()
    {
        Utils.Log("Stop all controllers immediate");
        if (serialCoordinator != null)
        {
            foreach (SerialController controller in serialCoordinator.GetControllers())
            {
                controller.StopImmediate();
            }
        }
    }


    #region INIT

    /// <summary>
    /// Does not call Clear; it replaces the map and adds one controller, which becomes the default
    /// at index 0 when the coordinator is empty. live is forced false first so SetLive(true) takes
    /// its off-to-on branch, opening controllers and starting the retry coroutine even if live was
    /// already true.
    /// </summary>
    public void InitAsNew()
    {
        Utils.Log("Comms Manager initialized as new");

        supressErrors = false;

        controllerMetaData = new Dictionary<SerialController, SerialControllerMetaData>();
        // While live is still false, the open attempt inside CreateController only sets
        // MasterNotLive.
        CreateController("Default Driver");

        live = false;
        SetLive(true);
    }

    /// <summary>
    /// Every controller is first tried while live is false, so each gets MasterNotLive unless its
    /// metadata is paused; SetLive then opens them if the project default asks for it, otherwise
    /// they wait until the master switch turns on.
    /// </summary>
    public void InitAsRestore(List<SerialControllerMetaData> metaDatas)
    {
        Clear();

        supressErrors = false;
        Utils.Log("Comms Manager restored");

        live = false;

        foreach(SerialControllerMetaData metaData in metaDatas)
        {

            // Each loop pass has its own metaData variable, so each name delegate reads its own
            // metadata.
            SerialController newController = serialCoordinator.CreateController(() => metaData.Name);
            controllerMetaData.Add(newController, metaData);
            // LiveOnLaunch false starts the controller disabled; Disabled is not saved, so this
            // sets it again on every restore.
            if (!metaData.LiveOnLaunch) metaData.Disabled = true;

            EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(newController, metaData));
            AttemptOpenSerialController(newController);
        }
        SetLive(ProjectDefaults.Instance.defaults.liveOnLaunch);
    }

    #endregion


    #region CONTROLLERS


    /// <summary>
    /// The coordinator receives the name as a delegate over cMetaData.Name, so a later rename of
    /// the metadata is what the delegate returns. The created event comes before the open attempt,
    /// which may only set a status if live is off or the search settings are empty.
    /// </summary>
    public SerialController CreateController(string name)
    {
        Utils.Log("Create controller with name: " + name);
        SerialControllerMetaData cMetaData = new SerialControllerMetaData(name);
        SerialController newController = serialCoordinator.CreateController(() => cMetaData.Name);

        controllerMetaData.Add(newController, cMetaData);
        EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(newController, cMetaData));
        AttemptOpenSerialController(newController);

        return newController;
    }

    /// <summary>
    /// Puts an existing controller back at a chosen coordinator index, where index 0 makes it the
    /// default. Dictionary.Add throws if the controller still has an entry.
    /// </summary>
    public void RestoreController(SerialController controller, SerialControllerMetaData metaData, int index)
    {
        Utils.Log("Restore controller with name: " + metaData.Name);
        serialCoordinator.InsertController(index, controller);

        controllerMetaData.Add(controller, metaData);
        EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(controller, metaData));
        AttemptOpenSerialController(controller);
    }


    /// <summary>
    /// Stops the controller, moves every effector it held to the default controller, then removes
    /// it from the coordinator and the map. The effectors are first copied into a new list; that
    /// copy is what the loop walks and what the caller gets back.
    /// </summary>
    public List<IHardwareEffector> DeleteController(SerialController controller)
    {
        Utils.Log("Delete controller with name: " + controllerMetaData[controller].Name);
        StopController(controller);
        List<IHardwareEffector> movedEffectors = new List<IHardwareEffector>();
        movedEffectors.AddRange(controllerMetaData[controller].Effectors);

        foreach (IHardwareEffector effector in movedEffectors)
        {
            effector.DeregisterWithSerialController();
            effector.RegisterWithSerialController(GetDefaultController());
        }

        serialCoordinator.RemoveController(controller);
        controllerMetaData.Remove(controller);

        EventsManager.Instance.SendEvent(new UIEvent_ControllerDestroyed(controller));
        return movedEffectors;
    }


    /// <summary>
    /// Index 0 of the coordinator's order is the default, so the list must not be empty.
    /// </summary>
    public SerialController GetDefaultController()
    {
        return serialCoordinator.GetControllers()[0];
    }


    public List<SerialController> GetAllControllers()
    {
        return serialCoordinator.GetControllers();
    }


    /// <summary>
    /// Returns the first controller whose metadata lists the effector, or null if none does.
    /// </summary>
    public SerialController GetControllerForHardwareEffector(IHardwareEffector effector)
    {
        foreach (SerialController controller in GetAllControllers())
        {
            if (controllerMetaData[controller].Effectors.Contains(effector))
            {
                return controller;
            }
        }

        return null;
    }

    /// <summary>
    /// Only started controllers count. Network controllers store their port number as text in
    /// LastOpenedPort, so port 59225 matches the string "59225" and this one lookup serves both
    /// kinds.
    /// </summary>
    public SerialController GetControllerForPortName(string portName)
    {
        foreach (SerialController controller in serialCoordinator.GetControllers())
        {
            if (controller.IsStarted &&
                controllerMetaData[controller].LastOpenedPort == portName)
            {
                return controller;
            }
        }

        return null;
    }

    /// <summary>
    /// Waits before each pass, including the first, and runs until StopCoroutine. Unstarted
    /// controllers get a new open attempt; started ones reporting Connected have their serial port
    /// rechecked.
    /// </summary>
    IEnumerator AttemptStartControllers()
    {
        while(true)
        {
            yield return new WaitForSeconds(searchInterval);
            foreach (SerialController controller in serialCoordinator.GetControllers())
            {
                if (!controller.IsStarted)
                {
                    AttemptOpenSerialController(controller);
                }
                else if (controllerMetaData[controller].Status == SerialControllerStatus.Connected)
                {
                    ConfirmControllerOpen(controller);
                }
            }
        }
    }

    /// <summary>
    /// Decides whether and where to start a controller, setting a status for each reason it cannot.
    /// Paused returns with no status change. The checks run in a fixed order, so the earliest
    /// failing one is the status the user sees.
    /// </summary>
    public void AttemptOpenSerialController(SerialController controller)
    {
        SerialControllerMetaData metaData = controllerMetaData[controller];
        if (metaData.Paused) return;

        if(!live)
        {
            UpdateStatus(controller, SerialControllerStatus.MasterNotLive);
            return;
        }

        // A disabled controller shows ControllerNotLive, except that error and upload statuses are
        // kept so the user still sees why it stopped.
        if (metaData.Disabled)
        {
            if (metaData.Status != SerialControllerStatus.CantOpenPort &&
                metaData.Status != SerialControllerStatus.CommandUndelivered &&
                metaData.Status != SerialControllerStatus.MiscError &&
                metaData.Status != SerialControllerStatus.BadVersion &&
                metaData.Status != SerialControllerStatus.Uploading &&
                metaData.Status != SerialControllerStatus.UploadFailed &&
                metaData.Status != SerialControllerStatus.UploadingSuccess)
            {
                UpdateStatus(controller, SerialControllerStatus.ControllerNotLive);
            }
            return;
        }

        if (metaData.communicationType == SerialCommunicationType.Serial)
        {
            if (metaData.UseExactPath && metaData.SearchExactPath == string.Empty)
            {
                UpdateStatus(controller, SerialControllerStatus.BadExactPort);
                return;
            }
            if (!metaData.UseExactPath && metaData.SearchQuery == string.Empty)
            {
                UpdateStatus(controller, SerialControllerStatus.EmptyQuery);
                return;
            }

            // Substring queries may not overlap another controller's query in either direction:
            // "usbmodem" and "usbmodem14" collide, and both controllers get CollidedQuery when
            // each is tried. Exact-path controllers and empty queries are not compared.
            if (!metaData.UseExactPath)
            {
                bool collision = false;
                foreach (SerialController otherController in serialCoordinator.GetControllers())
                {
                    if (otherController == controller) continue;
                    SerialControllerMetaData otherCMetaData = controllerMetaData[otherController];
                    if (otherCMetaData.UseExactPath) continue;
                    if (otherCMetaData.SearchQuery == string.Empty) continue;
                    if (otherCMetaData.SearchQuery.Contains(metaData.SearchQuery) ||
                        metaData.SearchQuery.Contains(otherCMetaData.SearchQuery))
                    {
                        collision = true;
                        break;
                    }
                }
                if (collision)
                {
                    UpdateStatus(controller, SerialControllerStatus.CollidedQuery);
                    return;
                }
            }

            List<string> allPossiblePorts = SerialPortsUtility.GetAllPossiblePorts();

            string foundPort = string.Empty;
            bool collidedWithAnOtherPort = false;
            // Takes the first matching port; a second, different match makes the search ambiguous,
            // while repeats of the same name are ignored. Example: query "ACM" over ports
            // "/dev/ttyACM0" and "/dev/ttyACM1" gives MultipleQueryHits.
            foreach (string port in allPossiblePorts)
            {
                if ((metaData.UseExactPath && port == metaData.SearchExactPath) ||
                    (!metaData.UseExactPath && port.Contains(metaData.SearchQuery)))
                {
                    if (foundPort == string.Empty)
                    {
                        foundPort = port;
                    }
                    else
                    {
                        if (port != foundPort) collidedWithAnOtherPort = true;
                    }
                }
            }

            if (collidedWithAnOtherPort)
            {
                UpdateStatus(controller, SerialControllerStatus.MultipleQueryHits);
                return;
            }
            else if (foundPort == string.Empty)
            {
                UpdateStatus(controller, SerialControllerStatus.NoPort);
                return;
            }
            else
            {
                // A port already held by another started controller is refused.
                if (GetControllerForPortName(foundPort) != null)
                {
                    UpdateStatus(controller, SerialControllerStatus.CollidedController);
                    return;
                }

                // Blocks reopening while this controller, any stopping controller on the same
                // port, or a recorded stop of that port has not yet reported OnControllerStopped;
                // the next coroutine pass tries again.
                lock (stoppingControllers)
                {
                    foreach (SerialController stoppingController in stoppingControllers)
                    {
                        if (stoppingController == controller || stoppingController.Port == foundPort)
                        {
                            UpdateStatus(controller, SerialControllerStatus.PortStillClosing);
                            return;
                        }
                    }

                    foreach (string port in stoppingPorts)
                    {
                       if (port == foundPort)
                        {
                            UpdateStatus(controller, SerialControllerStatus.PortStillClosing);
                            return;
                        }
                    }
                }

                // Set before Start because the handshake callback copies LastOpenedPort into
                // LastSuccessfulPort.
                metaData.LastOpenedPort = foundPort;
                controller.SignalPrecision = metaData.driverSignalPrecision;
                ResynchronizeMotors(controller);
                controller.Start(foundPort, metaData.BaudRate, DRIVER_VERSION, this);
                // WaitingForHandshake is skipped when the last attempt timed out, so a
                // HandshakeTimedOut status is not hidden by the new attempt.
                if (metaData.Status != SerialControllerStatus.HandshakeTimedOut)
                {
                    UpdateStatus(controller, SerialControllerStatus.WaitingForHandshake);
                }
            }
        }
        else if (metaData.communicationType == SerialCommunicationType.NetworkedSockets)
        {
            // A controller still finishing its stop would close the new listener as it ends.
            lock (stoppingControllers)
            {
                if (stoppingControllers.Contains(controller))
                {
                    UpdateStatus(controller, SerialControllerStatus.PortStillClosing);
                    return;
                }
            }

            // The number is compared as text against started controllers' LastOpenedPort.
            if (GetControllerForPortName(metaData.networkPort.ToString()) != null)
            {
                UpdateStatus(controller, SerialControllerStatus.CollidedNetworkController);
                return;
            }

            // The network port also may not equal the API server's port while that server is
            // running.
            if (APIManager.Instance.ServerLive &&
                ProjectDefaults.Instance.defaults.apiPort == metaData.networkPort)
            {
                UpdateStatus(controller, SerialControllerStatus.CollidedAPIPort);
                return;
            }

            // Storing the number as text is how GetControllerForPortName later finds this
            // controller.
            metaData.LastOpenedPort = metaData.networkPort.ToString();
            UpdateStatus(controller, SerialControllerStatus.WaitingForNetworkConnection);
            controller.SignalPrecision = metaData.driverSignalPrecision;
            ResynchronizeMotors(controller);
            controller.Start(metaData.networkPort, NETWORK_DRIVER_VERSION, this);
        }
    }

    /// <summary>
    /// Only serial controllers are checked: if the port from the last successful handshake is no
    /// longer listed, as after unplugging, the controller is stopped and shows NoPort, and later
    /// passes try to reopen it once it is no longer started.
    /// </summary>
    public void ConfirmControllerOpen(SerialController controller)
    {

        if (controllerMetaData[controller].communicationType == SerialCommunicationType.Serial &&
            !SerialPortsUtility.GetAllPossiblePorts().Contains(controllerMetaData[controller].LastSuccessfulPort))
        {
            StopController(controller);
            UpdateStatus(controller, SerialControllerStatus.NoPort);
        }
    }

    #endregion

    #region CALLBACKS

    /// <summary>
    /// Only the log line runs on the calling thread; the metadata changes wait for Update. The
    /// LastSuccessfulPort recorded here is what ConfirmControllerOpen later checks.
    /// </summary>
    public void OnHandshakeSuccessful(SerialController controller, string driverVersion)
    {
        Utils.Log("sucessful handshake on controller with name: " + controller.Name);
        serialTimeEvents.Enqueue(() =>
        {
            // A controller deleted since this was queued has nothing left to update.
            if (!controllerMetaData.ContainsKey(controller)) return;
            controllerMetaData[controller].LastSuccessfulPort = controllerMetaData[controller].LastOpenedPort;
            controllerMetaData[controller].DriverVersion = driverVersion;
            controllerMetaData[controller].AcceptingCommands = true;
            UpdateStatus(controller, SerialControllerStatus.Connected);
        });
    }

    /// <summary>
    /// The reported version is stored and the status becomes BadVersion; the controller is neither
    /// stopped nor disabled here.
    /// </summary>
    public void OnHandshakeWrongVersion(SerialController source, string driverVersion)
    {
        Utils.Log("incorrect handshake version on controller with name: " + source.Name);
        serialTimeEvents.Enqueue(() =>
        {
            if (!controllerMetaData.ContainsKey(source)) return;
            controllerMetaData[source].DriverVersion = driverVersion;
            UpdateStatus(source, SerialControllerStatus.BadVersion);
        });
    }

    /// <summary>
    /// The driver answered but accepts no commands, so AcceptingCommands is cleared along with the
    /// NotAcceptingCommands status.
    /// </summary>
    public void OnHandshakeListenOnly(SerialController source, string driverVersion)
    {
        Utils.Log("sucessful handshake (lisetn only) on controller with name: " + source.Name);
        serialTimeEvents.Enqueue(() =>
        {
            if (!controllerMetaData.ContainsKey(source)) return;
            controllerMetaData[source].DriverVersion = driverVersion;
            controllerMetaData[source].AcceptingCommands = false;
            UpdateStatus(source, SerialControllerStatus.NotAcceptingCommands);
        });
    }

    /// <summary>
    /// Logs a diagnostic snapshot right away, then queues a reaction chosen by the exception's
    /// type, where the first matching check wins. Reactions that disable the controller keep it
    /// from reopening until SetControllerLive turns it back on, and they also show a modal.
    /// </summary>
    public void OnError(SerialController controller, Exception error, bool isFatal)
    {
        if (supressErrors) return;

        // The queued closures read the message from this captured exception when Update runs them.
        ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(error);

        if (capture != null)
        {
            Utils.Log("error on controller with name: " + controller.Name + ". " + capture.SourceException.Message);

            // Builds a list such as "a, b, " with a trailing separator; it is only logged.
            string availablePortsList = "";
            foreach (string availablePort in SerialPortsUtility.GetAllPossiblePorts())
            {
                availablePortsList += availablePort;
                availablePortsList += ", ";
            }
            Utils.Log("available ports: " + availablePortsList);
            Utils.Log("controller status: ");
            foreach (SerialController aController in GetAllControllers())
            {
                // A failing sanity check is logged so the remaining controllers are still
                // reported.
                try
                {
                    aController.SanityCheckState();
                }
                catch(Exception err)
                {
                    Utils.Log(err.Message);
                }
                Utils.Log(aController.Name + " is " +
                    (aController.IsStarted ? "Started" : "Stopped") +
                    " and " +
                    (aController.IsOpen ? "Open" : "Closed") +
                    (aController.Port != string.Empty ? " On Port " + aController.Port : string.Empty));
            }


            Utils.Log("error on controller with name: " + controller.Name + ". " + capture.SourceException.Message);
            // One modal object per error; the queued closure fills in its body before sending it.
            GenericModalData modalData = new GenericModalData("Hardware driver error", "");
            Exception e = capture.SourceException;
            // A timeout only changes the status; the controller is neither stopped nor disabled
            // here.
            if (e is HandshakeTimeoutException)
            {
                Utils.Log("handshake timeout on controller with name: " + controller.Name);
                serialTimeEvents.Enqueue(() =>
                {
                    if (!controllerMetaData.ContainsKey(controller)) return;
                    UpdateStatus(controller, SerialControllerStatus.HandshakeTimedOut);
                });
            }
            else if (e is SerialDeviceException exception)
            {
                // Device errors disable and stop the controller. The message is matched against
                // known driver error tokens in order, the first hit choosing the text, and a busy
                // port changes the status to PortIsBusy instead of CantOpenPort.
                serialTimeEvents.Enqueue(() =>
                {
                    if (!controllerMetaData.ContainsKey(controller)) return;
                    Utils.Log("Device serial exception on controller with name: " + controllerMetaData[controller].Name);
                    controllerMetaData[controller].errorString = capture.SourceException.Message;
                    controllerMetaData[controller].Disabled = true;
                    StopController(controller);
                    SerialControllerStatus newStatus = SerialControllerStatus.CantOpenPort;

                    modalData.bodyText = "The hardware driver " + controllerMetaData[controller].Name + " reported an error: ";

                    // Example: a message containing "errServoCollision" gets the
                    // already-registered text, then the not-live sentence is appended after the
                    // chain.
                    if (exception.Message.Contains("errNoServoOnPin"))
                    {
                        modalData.bodyText += "No registered effector on given pin. ";
                    }
                    else if (exception.Message.Contains("errNoSpaceAvailable"))
                    {
                        modalData.bodyText += "The hardware driver reached the max number of allowed registered effectors. See Readme_BottangoArduinoDriver.pdf in the BottangoArduinoDriver folder for more info. ";
                    }
                    else if (exception.Message.Contains("errCmdTooLong") || exception.Message.Contains("errTooManyCommands") || exception.Message.Contains("errTooManyParams"))
                    {
                        modalData.bodyText += "The hardware driver received a faulty command. ";
                    }
                    else if (exception.Message.Contains("Permission"))
                    {
                        modalData.bodyText += exception.Message + ". ";
                    }
                    else if (exception.Message.Contains("errServoCollision"))
                    {
                        modalData.bodyText += "Already registered effector on given pin. ";
                    }
                    else if (exception.Message.Contains("errSrv+Stp"))
                    {
                        modalData.bodyText += "The hardware driver has stepper motors enabled, and you are adding a servo. You cannot control both steppers and servos on the same hardware driver. Use a different driver for your servo, or disable steppers on this driver.";
                    }

                    else if (exception.Message.Contains("errI2COverrun"))
                    {
                        modalData.bodyText += "The hardware driver reached the max number of allowed registered i2c drivers of a single type. See Readme_BottangoArduinoDriver.pdf in the BottangoArduinoDriver folder for more info. ";
                    }
                    else if (exception.Message.Contains("errMissingLibrary"))
                    {
                        modalData.bodyText += "The hardware driver has not enabled support for the required external library. See Readme_BottangoArduinoDriver.pdf in the BottangoArduinoDriver folder for instructions on how to enable. ";
                    }
                    else if (exception.Message.Contains("errInvalidPin"))
                    {
                        modalData.bodyText += "The entered pin is not valid for this kind of effector. ";
                    }
                    else if (exception.Message.Contains("errEnStep"))
                    {
                        modalData.bodyText += "The hardware driver has not enabled support for stepper motors. See Readme_BottangoArduinoDriver.pdf in the BottangoArduinoDriver folder for instructions on how to enable.";
                    }
                    else if (exception.Message.Contains("Access is denied"))
                    {
                        // The busy case names the port from LastOpenedPort, the one the last open
                        // attempt chose.
                        newStatus = SerialControllerStatus.PortIsBusy;
                        modalData.bodyText += "The requested port: " + controllerMetaData[controller].LastOpenedPort + " is currently busy." +
                            "\n\nMake sure you don't have any other open serial applications (like a serial monitor)." +
                            "\nYou can also try unplugging and replugging in your device.";
                    }
                    else
                    {
                        modalData.bodyText += exception.Message + ".";
                    }
                    modalData.bodyText += "The hardware driver has been set to not live.";
                    UpdateStatus(controller, newStatus);
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                });
            }
            else if (e is CommandUndeliverableException)
            {
                Utils.Log("Command Undeliverable exception on controller with name: " + controller.Name);
                // The controller is disabled and stopped, and CommandUndelivered is one of the
                // statuses a disabled controller keeps.
                serialTimeEvents.Enqueue(() =>
                {
                    if (!controllerMetaData.ContainsKey(controller)) return;
                    controllerMetaData[controller].errorString = capture.SourceException.Message;
                    controllerMetaData[controller].Disabled = true;
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.CommandUndelivered);
                    modalData.bodyText = "The hardware driver " + controllerMetaData[controller].Name + " reported an error: Command not recieved. The hardware driver has been set to not live.";
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                });
            }
            else if (e is DeviceResetException)
            {
                Utils.Log("Device reset exception on controller with name: " + controller.Name);
                // A reset stops the controller without disabling it, so the retry coroutine can
                // open it again once the stop completes.
                serialTimeEvents.Enqueue(() =>
                {
                    if (!controllerMetaData.ContainsKey(controller)) return;
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.Resetting);
                });
            }
            else if (e is ThreadInterruptedException)
            {
                Utils.Log("Thread interrupt exception on controller with name: " + controller.Name);
                // Also not disabled; it shows ControllerNotLive until a later open attempt sets a
                // new status.
                serialTimeEvents.Enqueue(() =>
                {
                    if (!controllerMetaData.ContainsKey(controller)) return;
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.ControllerNotLive);
                });
            }
            else
            {
                // Any other exception disables the controller and shows its raw message in the
                // modal.
                Utils.Log("Unhandled exception on controller with name: " + controller.Name);
                serialTimeEvents.Enqueue(() =>
                {
                    if (!controllerMetaData.ContainsKey(controller)) return;
                    controllerMetaData[controller].errorString = capture.SourceException.Message;
                    controllerMetaData[controller].Disabled = true;
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.MiscError);
                    modalData.bodyText = "The hardware driver " + controllerMetaData[controller].Name + " reported an error: " + capture.SourceException.Message;
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                });
            }
        }
    }

    public void OnMotorPositionReported(SerialController controller, float position)
    {
    }

    #endregion

    private void UpdateStatus(SerialController controller, SerialControllerStatus status)
    {
        // The controller must be in controllerMetaData; queued updates for a removed controller
        // return before they reach here.
        controllerMetaData[controller].Status = status;
        // The event is raised even when the status does not change; a controller with no matching
        // port sends NoPort again on every coroutine pass.
        EventsManager.Instance.SendEvent(new UIEvent_ControllerStatusChanged(controller, status));
    }


    /// <summary>
    /// Acts only on a change of state; a repeated value just logs. Turning on sets live before the
    /// open attempts so they pass the master check, then starts the retry coroutine. Turning off
    /// stops the coroutine and all controllers first and sets live false last.
    /// </summary>
    public void SetLive(bool live)
    {
        Utils.Log("Set master live: " + live);
        if (!this.live && live)
        {
            this.live = true;
            foreach (SerialController controller in GetAllControllers())
            {
                AttemptOpenSerialController(controller);
            }
            searchCoroutine = StartCoroutine(AttemptStartControllers());
            EventsManager.Instance.SendEvent(new UIEvent_MasterLiveStateChanged(true));
        }
        else if (this.live && !live)
        {
            if (searchCoroutine != null) StopCoroutine(searchCoroutine);
            StopAll();
            foreach (SerialController controller in GetAllControllers())
            {
                UpdateStatus(controller, SerialControllerStatus.MasterNotLive);
            }
            this.live = false;
            EventsManager.Instance.SendEvent(new UIEvent_MasterLiveStateChanged(false));
        }
    }

    /// <summary>
    /// Changes something only when the request differs from the Disabled flag. Enabling tries to
    /// open at once instead of waiting for the coroutine; disabling stops the controller, and the
    /// coroutine's attempts return early while it stays disabled.
    /// </summary>
    public void SetControllerLive(SerialController controller, bool live)
    {
        Utils.Log("Set controller live: " + controllerMetaData[controller].Name);
        SerialControllerMetaData metaData = controllerMetaData[controller];

        if (metaData.Disabled && live)
        {
            metaData.Disabled = false;
            AttemptOpenSerialController(controller);
        }
        else if (!metaData.Disabled && !live)
        {
            metaData.Disabled = true;
            StopController(controller);
        }
    }



    /// <summary>
    /// Runs each queued action on the main thread, including any queued while draining, until the
    /// queue is empty.
    /// </summary>
    private void Update()
    {
        while (serialTimeEvents.TryDequeue(out System.Action serialTimeEvent))
        {
            serialTimeEvent.Invoke();
        }
    }

    /// <summary>
    /// Clears the effector curves on each controller but leaves connections open.
    /// </summary>
    public void StopAllMovement()
    {
        Utils.Log("Stop all movement");
        foreach (SerialController controller in GetAllControllers())
        {
            controller.ClearAllEffectorCurves();
        }
    }

    /// <summary>
    /// A newly loaded project starts from one default controller.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_NewProjectLoaded)
        {
            InitAsNew();
        }
    }

    /// <summary>
    /// The controller and its port are listed as stopping before Stop is called, so an open attempt
    /// made before OnControllerStopped arrives gets PortStillClosing. Motors are marked
    /// unsynchronized so ResynchronizeMotors re-registers them on the next start. A controller that
    /// is not started is only logged.
    /// </summary>
    public void StopController(SerialController controller)
    {
        Utils.Log("Stop controller: " + controllerMetaData[controller].Name);
        if (controller.IsStarted)
        {
            lock (stoppingControllers)
            {
                if (!stoppingControllers.Contains(controller))
                {
                    stoppingControllers.Add(controller);
                }
                if (controller.Port != string.Empty &&
                    !stoppingPorts.Contains(controller.Port))
                {
                    stoppingPorts.Add(controller.Port);
                }
            }

            controller.Stop();

            foreach (IHardwareEffector effector in  controllerMetaData[controller].Effectors)
            {
                if (effector is Motor)
                {
                    (effector as Motor).SetSynchronized(false);
                }
            }
        }
        else
        {
            Utils.Log("Controller already stopped: " + controllerMetaData[controller].Name);
        }
    }

    /// <summary>
    /// A live motor that its driver's stop unsynchronized gets a new effector as its driver starts
    /// again, so it registers where it stands and is synchronized.
    /// </summary>
    private void ResynchronizeMotors(SerialController controller)
    {
        foreach (Motor motor in controllerMetaData[controller].Effectors.OfType<Motor>())
        {
            if (motor.live && !motor.synchronized)
            {
                motor.SetLive(false);
                motor.SetLive(true);
            }
        }
    }

    public void OnControllerStopped(SerialController source, string portName)
    {
        // Can arrive on a driver thread after DeleteController removed the controller, so the name
        // comes from the controller and not from the metadata map.
        Utils.Log("Stop controller completed on port: " + portName + " name: " + source.Name);
        // Removing both entries is what lets the next open attempt on this controller or port go
        // ahead; entries already gone are ignored.
        lock (stoppingControllers)
        {
            if (stoppingControllers.Contains(source))
            {
                stoppingControllers.Remove(source);
            }
            if (stoppingPorts.Contains(portName))
            {
                stoppingPorts.Remove(portName);
            }
        }
    }
}
