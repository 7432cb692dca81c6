/*
 * Holds a conversion's output: one file path, or a list of paths.
 */
using System.Collections.Generic;

namespace Obvabex.Application.Services.Conversion
{
    public class ConvertedFileInfo
    {
        public string FilePath { get; set; }
        public List<string> FilePaths { get; set; }
    }
}
