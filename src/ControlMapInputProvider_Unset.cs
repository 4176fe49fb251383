/*
 * Placeholder provider for a binding with no input: it is never connected, always reads 0, reports
 * an Invalid value type, and every lifecycle method does nothing.
 */
using UnityEngine;

public class ControlMapInputProvider_Unset : IControlMapInputProvider
{
    public IControlMapInputProvider Clone()
    {
        var cloned = new ControlMapInputProvider_Unset();
        return cloned;
    }

    public bool Connected()
    {
        return false;
    }

    public void Disable()
    {
    }

    public void Dispose()
    {
    }

    public void Enable()
    {
    }

    public string GetDisplayName()
    {
        return "Unset Media Provider";
    }

    public void Initialize()
    {
    }

    public void InitializeForRecordingWillBegin(float? expectedRecordingTime)
    {
    }

    public void FinalizeAtRecordingEnd()
    {
    }

    public float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null)
    {
        return 0f;
    }

    public void Restore()
    {
    }

    public LiveInputUtilities.ControlValueType GetControlValueType()
    {
        return LiveInputUtilities.ControlValueType.Invalid;
    }
}
