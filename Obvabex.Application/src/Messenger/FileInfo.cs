namespace Obvabex.Application.Messenger
{
    /// <summary>
    /// The document a DocLoaded or DocSaved message is about.
    /// </summary>
    public class FileInfo
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public bool IsFileOpen { get; set; }
    }
}
