/// <summary>
/// Ordered from least to most live; a status only counts as fully working at LiveAndSynced.
/// </summary>
public enum EffectorStatus
{
    MasterNotLive, //the configuration for the root animatable that this effectors animatable driver is part of is not Live, so the effector cannot be sent to the Live board, and we won't get feedback from unity
    DriverNotLive, //this effector is part of an animatable driver that is not live, so we won't get feedback from unity
    EffectorNotLive, //this effector itself has failed validation, so we won't get feedback from that animator driver
    LiveAndDesynced, //this effector is live, but we haven't passed a valid target yet
    LiveAndSynced //this effector is live and fully active
}
