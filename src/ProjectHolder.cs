/// <summary>
/// A saved project as it is read from its file; the version converters upgrade the file's JSON
/// into it.
/// </summary>
public class ProjectHolder
{
}
