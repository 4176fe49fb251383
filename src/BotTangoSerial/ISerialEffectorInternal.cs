namespace BotTangoSerial
{
    /// <summary>
    /// Used by the serial thread to choose which effector sends next.
    /// </summary>
    public interface ISerialEffectorInternal
    {
        // Called by the serial publisher thread. These methods should not require locking.
        // First called to determine whether there is work this effector has to do,
        // and the priority of the command, allowing comparison to other effectors.
        TimeRange GetHighestPriorityCommand();

        // Called to take the command the effector has selected.
        // It is thus the responsibility of the effector to store this internally.
        Command PopHighestPriorityCommand();

        ISerialHardwareConfiguration HardwareConfiguration { get; }

        // Force effector to transmit its target.
        void Invalidate();
    }
}
