using System.Runtime.InteropServices;
using System.Text;

namespace ObvaBex.Desktop.Extensions;

/// <summary>
/// Tells how the program runs: under Wine, as a Store (packaged) app, on Windows 7.
/// </summary>
public static class AppModelManager {
    private const int APPMODEL_ERROR_NO_PACKAGE = 15700;
    private const int ERROR_INSUFFICIENT_BUFFER = 122;

    private static readonly Lazy<string> PackageFullName = new(GetPackageFullName);

    /// <summary>
    /// Wine's ntdll exports wine_get_version, Windows' does not.
    /// </summary>
    public static bool IsWine() {
        if (!OperatingSystem.IsWindows() || !NativeLibrary.TryLoad("ntdll.dll", out var ntdll))
            return false;

        return NativeLibrary.TryGetExport(ntdll, "wine_get_version", out _);
    }

    public static bool IsWindows7() =>
        OperatingSystem.IsWindows() && Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1;

    /// <summary>
    /// True when the process has a package identity, i.e. it was installed from the Store.
    /// </summary>
    public static bool IsStoreIdentity => PackageFullName.Value != null;

    /// <summary>
    /// The package the program was installed with, or empty for a plain install.
    /// </summary>
    public static string TrackingIdentifier => PackageFullName.Value ?? string.Empty;

    private static string GetPackageFullName() {
        // Windows 7 has no package identity (and no GetCurrentPackageFullName).
        if (!OperatingSystem.IsWindowsVersionAtLeast(6, 2))
            return null;

        try {
            var length = 0;
            var result = GetCurrentPackageFullName(ref length, null);
            if (result != ERROR_INSUFFICIENT_BUFFER)
                return null;

            var builder = new StringBuilder(length);
            return GetCurrentPackageFullName(ref length, builder) == 0 ? builder.ToString() : null;
        } catch (EntryPointNotFoundException) {
            return null;
        }
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);
}
