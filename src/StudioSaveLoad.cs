/// <summary>
/// Keeps whether the project has changes not yet saved.
/// </summary>
public static class StudioSaveLoad
{
    public static bool SaveStateDirty { get; private set; }

    public static void SetSaveStateDirty()
    {
        SaveStateDirty = true;
    }
}
