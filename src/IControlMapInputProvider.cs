public interface IControlMapInputProvider
{
    //should not be called externally, generally should be called by parent ILiveControlAxis
    //don't need to worry about a robustly cleaning up the raw inputs, we'll assume this is called by ILiveControlAxis
    //after all ILiveControlMaps have disposed.
    void Initialize();
    /// <summary>
    /// Rebuilds a provider loaded from saved data, in place of Initialize.
    /// </summary>
    void Restore();
    void Dispose();

    bool Connected();

    //DISPLAY INFO
    string GetDisplayName(); //mouse, gamepad 0, duplex lab 1, etc.

    //RUNTIME
    IControlMapInputProvider Clone();
    void Enable();
    void Disable();

    /// <summary>
    /// The expected time may be null when the recording length is not known.
    /// </summary>
    void InitializeForRecordingWillBegin(float? expectedRecordingTime);
    void FinalizeAtRecordingEnd();

    //get the current axis value
    LiveInputUtilities.ControlValueType GetControlValueType();
    /// <summary>
    /// When processingConfig is null, ReadCurrent runs without a processing config.
    /// </summary>
    float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null);
}
