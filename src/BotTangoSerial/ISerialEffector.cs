/*
 * Adds public controls to the inherited internal effector methods: hardware configuration, start,
 * stop, manual resync and curve management. ClearAllCurves also clears on the device unless told
 * otherwise.
 */
namespace BotTangoSerial
{
    public interface ISerialEffector : ISerialEffectorInternal
    {
        void SetHardwareConfiguration(ISerialHardwareConfiguration configuration);
        
        void Start();
        void Stop();
        void ManualResync(int syncValue);

        void AddCurve(ISerialCurve curve);

        void ClearAllCurves(bool alsoClearOnDevice = true);
    }
}
