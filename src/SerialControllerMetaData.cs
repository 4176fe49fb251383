/*
 * Holds one hardware driver's connection settings, its effector list and its runtime state.
 * Members without JsonIgnore are the ones Newtonsoft.Json writes out, while status, error text,
 * version and the Paused, Disabled and AcceptingCommands flags exist only while running.
 * AddEffector keeps the effector list free of duplicates, and ValidateEffectors and Sanitize drop
 * entries missing from the part or media registries or from a given list.
 */
using BotTangoSerial;
using BottangoCore.MediaControl;
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class SerialControllerMetaData
{
    public string Name = string.Empty;
    public SerialCommunicationType communicationType;
    public bool UseExactPath;
    public string SearchQuery = string.Empty;
    public string SearchExactPath = string.Empty;
    public int BaudRate;
    public bool LiveOnLaunch;
    public string LastSuccessfulPort = string.Empty;
    public NetworkedAnimationStrategy networkedAnimationStrategy = NetworkedAnimationStrategy.Curves;
    public int networkedSampleRate = 60;
    public int networkPort = 59225;

    public MaxMotorSignalRange signalRange;
    public DriverSignalPrecision driverSignalPrecision;

    public List<IHardwareEffector> Effectors = new List<IHardwareEffector>();

    [JsonIgnore]
    public string errorString = string.Empty;
    [JsonIgnore]
    public string DriverVersion = string.Empty;
    [JsonIgnore]
    public SerialControllerStatus Status { get; set; }
    [JsonIgnore]
    public string LastOpenedPort = string.Empty;
    [JsonIgnore]
    public bool Paused;
    [JsonIgnore]
    public bool Disabled;
    [JsonIgnore]
    public bool AcceptingCommands;

    /// <summary>
    /// Defaults for a new driver: exact-path search with an empty path, so opening reports
    /// BadExactPort until a path is set; 115200 baud; live on launch; and "None" as the last
    /// successful port.
    /// </summary>
    public SerialControllerMetaData(string Name)
    {
        this.Name = Name;
        SearchExactPath = string.Empty;
        BaudRate = 115200;
        UseExactPath = true;
        SearchQuery = string.Empty;
        LiveOnLaunch = true;
        Effectors = new List<IHardwareEffector>();
        Status = SerialControllerStatus.NoPort;
        Paused = false;
        Disabled = false;
        LastSuccessfulPort = "None";
    }

    /// <summary>
    /// Used when deserializing; only the field initializers apply, so booleans start false and
    /// BaudRate 0 until saved values are filled in.
    /// </summary>
    public SerialControllerMetaData()
    {
    }

    public void AddEffector(IHardwareEffector effector)
    {
        if (!Effectors.Contains(effector))
        {
            Effectors.Add(effector);
        }
    }

    public void RemoveEffector(IHardwareEffector effector)
    {
        if (Effectors.Contains(effector))
        {
            Effectors.Remove(effector);
        }
    }

    /// <summary>
    /// Collects first and removes after the loop, since removing inside a foreach over Effectors
    /// would throw. Part effectors must still be in PartDepot and media effectors in MediaManager;
    /// other kinds are kept.
    /// </summary>
    public void ValidateEffectors()
    {
        List<IHardwareEffector> toRemove = new List<IHardwareEffector>();
        foreach (IHardwareEffector effector in Effectors)
        {
            if (effector is EffectorPart && !PartDepot.Instance.GetAllParts().Contains(effector as Part))
            {
                toRemove.Add(effector);
                Debug.LogWarning("invalid part effector found in controller meta data: " + (effector as Part).Name);
            }
            else if (effector is BotMediaEffector && !MediaManager.Instance.GetAllMediaEffectors().Contains(effector as BotMediaEffector))
            {
                toRemove.Add(effector);
                Debug.LogWarning("invalid media effector found in controller meta data: " + (effector as BotMediaEffector).GetName());
            }
        }

        foreach (IHardwareEffector remover in toRemove)
        {
            RemoveEffector(remover);
        }
    }

    /// <summary>
    /// Same pattern against a given list; returns true when anything was removed, so two stale
    /// effectors give a count of 2 and true.
    /// </summary>
    public bool Sanitize(List<IHardwareEffector> projectEffectors)
    {
        List<IHardwareEffector> toRemove = new List<IHardwareEffector>();
        foreach (IHardwareEffector effector in Effectors)
        {
            if (!projectEffectors.Contains(effector))
            {
                LogManager.Instance.Log("WARN sanitize controller effector " + Name);
                toRemove.Add(effector);
            }
        }

        foreach (IHardwareEffector remover in toRemove)
        {
            RemoveEffector(remover);
        }

        return toRemove.Count > 0;
    }
}
