// Stand-in for SolidFramework.Plumbing.GZip of the SolidFramework SDK: unpacks a gzip-packed
// resource into a file of the given folder.
using System.IO.Compression;

namespace SolidFramework.Plumbing
{
    public static class GZip
    {
        /// <summary>
        /// Writes the unpacked source to directory + fileName without its ".compressed" ending.
        /// </summary>
        public static void Decompress(Stream source, string directory, string fileName, ProgressTicker ticker)
        {
            ticker?.StartEpisode(fileName);
            var target = Path.Combine(directory, fileName.EndsWith(".compressed") ? Path.GetFileNameWithoutExtension(fileName) : fileName);
            using (var gzip = new GZipStream(source, CompressionMode.Decompress, leaveOpen: true))
            using (var output = File.Create(target))
            {
                gzip.CopyTo(output);
            }
            ticker?.RawTick(1, true);
            ticker?.EndEpisode();
        }
    }
}
