/// <summary>
/// The answer of a media provider to whether a media file can be used.
/// </summary>
public class MediaProviderValidMediaResult
{
}
