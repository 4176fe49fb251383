/*
 * Base class for a media clip that can also be triggered on serial hardware. Turning hardware
 * playback on registers the effector with a controller, either the one listed for it or the
 * default one. SetLive(true) then asks CouldGoLive whether any effector on that controller shares
 * its identifier, and only if none does it creates a trigger event caster from userSetIdentifier.
 * Deregistering first takes the effector offline, then removes it from the controller's metadata
 * and tears down its serial effector. serialController, serialEffector and live are the shared
 * state these steps keep in line, while playback itself is left to subclasses.
 */
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using Newtonsoft.Json;
using JalveVio.Bottango.Serialization;
using UnityEngine;
using BotTangoSerial;

public abstract class BotMediaEffector : IHardwareEffector, IAnimatable
{
    // User set fields

    public string userSetIdentifier = "myMedia";
    /// <summary>
    /// Set only by EnablePlayOnHardware and DisablePlayOnHardware; on restore it decides whether
    /// the effector registers with a controller at all.
    /// </summary>
    public bool playOnHardware;
    /// <summary>
    /// Read only in InitAsRestored, and even then going live still needs CouldGoLive to pass.
    /// </summary>
    public bool liveOnLaunch;
    public MediaPath mediaPath;
    /// <summary>
    /// While set, the video driver's methods return early, so the effector neither seeks nor plays.
    /// </summary>
    [JsonIgnore] public bool hasError = false;
    [JsonIgnore] public string errorString;

    /// <summary>
    /// Non-null only between CreateSerialEffector and DestroyCurrentSerialEffector, which in
    /// practice means while live is true.
    /// </summary>
    [JsonIgnore] protected BotTangoSerial.ISerialEffector serialEffector;

    [JsonIgnore] public BotMediaAnimatableDriver botMediaAnimatableDriver { get; protected set; }

    [JsonIgnore] public float length { get; protected set; }
    [JsonIgnore] public BotTangoSerial.SerialController serialController { get; protected set;}
    [JsonIgnore] public bool live { get; protected set;}

    public BotMediaEffector(MediaPath path)
    {
        mediaPath = path;
    }

    public BotMediaEffector()
    {
    }

    public virtual void InitAsRestored()
    {
        // Any effector from before restore is dropped; one is only rebuilt through SetLive, so a
        // restored effector starts offline. With no controller listing it, the default one takes
        // it, as when hardware playback is enabled.
        serialEffector = null;
        if (playOnHardware)
        {
            serialController = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);
            if (serialController == null)
            {
                serialController = SerialCommsManager.Instance.GetDefaultController();
            }
            RegisterWithSerialController(serialController);
            live = false;
            if (CouldGoLive() && liveOnLaunch)
            {
                SetLive(true);
            }
        }
    }

    #region IHardwareEffector

    public abstract float GetPlaybackTimeFromStart();
    public abstract void Pause();
    public abstract void Play();
    public abstract void SetPlaybackOffsetFromStart(float offset);
    public abstract UnityEngine.AudioSource GetAudioSource();
    public abstract bool IsPlaying();
    public abstract void Destroy();

    #region IAnimatable
    public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        MediaAnimationTrack track = new MediaAnimationTrack(this, parentClip);
        return track;
    }
    #endregion

    #region IHardwareEffector

    public ISerialEffector GetSerialEffector()
    {
        return serialEffector;
    }

    public void RegisterWithSerialController(SerialController controller)
    {
        // Deregistering first tears down any live serial effector on the old controller, so the
        // effector is listed on one controller's metadata at a time.
        DeregisterWithSerialController();

        serialController = controller;
        // The controller needs an entry in controllerMetaData, since the indexer is used directly.
        SerialCommsManager.Instance.controllerMetaData[controller].AddEffector(this);
    }
    public void DeregisterWithSerialController()
    {
        if (serialController == null)
        {
            return;
        }

        // Runs before serialController is cleared because SetLive does nothing once the controller
        // is null.
        SetLive(false);
        SerialCommsManager.Instance.controllerMetaData[serialController].RemoveEffector(this);
        if (serialEffector != null &&
            serialController.GetAllEffectors().Contains(serialEffector))
        {
            DestroyCurrentSerialEffector();
        }
        // Cleared last so GetEffectorStatus and SetLive see the effector as unregistered from here
        // on.
        serialController = null;
    }

    /// <summary>
    /// Two different effectors collide when their identifiers match, for example both left at
    /// "myMedia"; comparing an effector with itself gives false, so CouldGoLive can walk a list
    /// that includes this one.
    /// </summary>
    public bool CollidesWithEffector(IHardwareEffector otherEffector)
    {
        if (otherEffector == this)
        {
            return false;
        }
        if (otherEffector.GetSerialIdentifier() == GetSerialIdentifier())
        {
            return true;
        }
        return false;
    }

    public virtual bool MovementOverTimeIsValid(float startMovement, float endMovement, float duration)
    {
        return true;
    }

    public string GetSerialIdentifier()
    {
        return userSetIdentifier;
    }

    public void EnablePlayOnHardware()
    {
        // Returns early when already enabled, so a repeated call does not deregister and
        // re-register.
        if (playOnHardware)
        {
            return;
        }

        playOnHardware = true;
        SerialController controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(this);
        if (controller == null)
        {
            controller = SerialCommsManager.Instance.GetDefaultController();
        }
        RegisterWithSerialController(controller);
    }
    public void DisablePlayOnHardware()
    {
        if (!playOnHardware)
        {
            return;
        }
        
        playOnHardware = false;
        DeregisterWithSerialController();
    }
    public void SetLive(bool live)
    {
        if (serialController == null)
        {
            return;
        }

        // Only a change of state acts: off to on needs a free identifier, on to off drops the
        // serial effector, and asking for the current state does nothing.
        if (!this.live & live)
        {
            if (!CouldGoLive())
            {
                return;
            }

            this.live = true;
            CreateSerialEffector();

        }
        else if (this.live & !live)
        {
            if (serialEffector != null)
            {
                DestroyCurrentSerialEffector();
            }
            this.live = false;
        }
    }
    public void CreateSerialEffector()
    {
        if (serialEffector != null)
        {
            DestroyCurrentSerialEffector();
        }
        // GenerateSerialHardwareConfiguration always builds a
        // TriggerEventCasterHardwareConfiguration, so this cast gets that object.
        serialEffector = serialController.AddEventCaster(GenerateSerialHardwareConfiguration() as TriggerEventCasterHardwareConfiguration);
        serialEffector.Start();
    }

    public ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        return new TriggerEventCasterHardwareConfiguration(userSetIdentifier);
    }

    public void DestroyCurrentSerialEffector()
    {
        serialController.RemoveEffector(serialEffector);
        serialEffector = null;
    }
    public bool CouldGoLive()
    {
        if (serialController == null)
        {
            return false;
        }

        // Every effector registered on the same controller is checked, this one included;
        // CollidesWithEffector returns false for itself.
        foreach (IHardwareEffector otherEffector in SerialCommsManager.Instance.controllerMetaData[serialController].Effectors)
        {
            if (otherEffector.CollidesWithEffector(this))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The checks run in order and the first failing one is reported. For example, with playback
    /// on, the manager live and the controller connected but live false, the result is
    /// EffectorNotLive.
    /// </summary>
    public virtual EffectorStatus GetEffectorStatus()
    {
        if (!playOnHardware)
        {
            return EffectorStatus.EffectorNotLive;
        }
        if (!SerialCommsManager.Instance.live)
        {
            return EffectorStatus.MasterNotLive;
        }

        if (SerialCommsManager.Instance.controllerMetaData[serialController].Disabled || 
            SerialCommsManager.Instance.controllerMetaData[serialController].Status != SerialControllerStatus.Connected)
        {
            return EffectorStatus.DriverNotLive;
        }
        if (!live)
        {
            return EffectorStatus.EffectorNotLive;
        }
        return EffectorStatus.LiveAndSynced;
    }

    public string GetName()
    {
        return mediaPath.GetName(false);
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return botMediaAnimatableDriver;
    }

    /// <summary>
    /// Null means media sets no cap on movement speed, and CreateNewControlMap likewise gives no
    /// live control map.
    /// </summary>
    public float? GetMaxNormalizedMovementPerSecond()
    {
        return null;
    }

    public ILiveControlMap CreateNewControlMap()
    {
        return null;
    }
    #endregion
    #endregion
}
