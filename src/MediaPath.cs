/// <summary>
/// Where a media file of the project is.
/// </summary>
public class MediaPath
{
    public string path;

    public MediaPath(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// The file's name, with or without its extension.
    /// </summary>
    public string GetName(bool includeExtension)
    {
        return includeExtension ? System.IO.Path.GetFileName(path) : System.IO.Path.GetFileNameWithoutExtension(path);
    }
}
