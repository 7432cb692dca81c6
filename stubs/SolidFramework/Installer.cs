// Stand-in for SolidFramework.Configuration.Installer of the SolidFramework SDK (a native PDF
// conversion engine, not rebuilt): only the folder its native files unpack to. This stand-in
// carries no packed native files, as on a machine without the SDK.
namespace SolidFramework.Configuration
{
    public static class Installer
    {
        /// <summary>
        /// The per-user folder the native files would be unpacked to, ending in a separator.
        /// </summary>
        public static string NativePlatformDirectory { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolidFramework",
                typeof(Installer).Assembly.GetName().Version.ToString()) + Path.DirectorySeparatorChar;
    }
}
