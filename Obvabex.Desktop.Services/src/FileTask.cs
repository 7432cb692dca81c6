/*
 * Describes one conversion job: the input file, where its result should be written, a string
 * option map and the tool to run.
 */
using System.Collections.Generic;
using Obvabex.Desktop.Services.Models;

namespace Obvabex.Desktop.Services
{
    public class FileTask
    {
        public string Path { get; set; }
        
        public string OutputPath { get; set; }
        
        public Dictionary<string, string> Options { get; } = new Dictionary<string, string>();

        public FileTaskTool Tool { get; set; }
    }
}
