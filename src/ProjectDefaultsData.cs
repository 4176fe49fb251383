/// <summary>
/// Values of ProjectDefaults: the API's network port and whether hardware goes live when a project
/// opens.
/// </summary>
public class ProjectDefaultsData
{
    public int apiPort = 59224;
    public bool liveOnLaunch = true;
}
