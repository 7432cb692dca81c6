namespace Obvabex.Application.Models
{
    /// <summary>
    /// An entry of the recent files list.
    /// </summary>
    public class RecentFile
    {
        public RecentFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Filename => System.IO.Path.GetFileName(Path);
    }
}
