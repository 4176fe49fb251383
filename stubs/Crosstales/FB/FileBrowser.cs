// Stand-in for the Crosstales file browser engine add-on (namespace Crosstales.FB): the platform's
// file dialogs. A dialog here shows nothing: it returns what the user answers, which the host or a
// test sets beforehand.
namespace Crosstales.FB
{
    public class FileBrowser
    {
        public static FileBrowser Instance { get; } = new FileBrowser();

        /// <summary>
        /// Stand-in only: the path the user gives the save dialogs, or an empty string to cancel them.
        /// </summary>
        public string userPath = string.Empty;

        public string SaveFile(string defaultName, params string[] extensions)
        {
            return userPath;
        }
    }
}
