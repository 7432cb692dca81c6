using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace ObvaBex.Desktop.Extensions;

/// <summary>
/// Whether this program is the user's default PDF reader, and a way to let the user make it one.
/// </summary>
public static class FileAssociationManager {
    private const string Extension = ".pdf";

    private static bool? _isUserChoice;

    /// <summary>
    /// Choosing the default app per user is offered from Windows 8 on.
    /// </summary>
    public static bool IsSupported => OperatingSystem.IsWindowsVersionAtLeast(6, 2);

    /// <summary>
    /// Cached until <see cref="Invalidate"/>: the effective default handler of .pdf is this
    /// executable.
    /// </summary>
    public static bool IsUserChoice => _isUserChoice ??= QueryIsUserChoice();

    public static void Invalidate() => _isUserChoice = null;

    /// <summary>
    /// Opens the system's default apps page, where the user picks the PDF reader.
    /// </summary>
    public static void SetUserChoice() {
        Invalidate();
        if (!IsSupported)
            return;

        Process.Start(new ProcessStartInfo("ms-settings:defaultapps") { UseShellExecute = true });
    }

    private static bool QueryIsUserChoice() {
        if (!IsSupported)
            return false;

        try {
            var registration = (IApplicationAssociationRegistration)Activator.CreateInstance(
                Type.GetTypeFromCLSID(new Guid("591209c7-767b-42b2-9fba-44ee4615f2c7")));
            registration.QueryCurrentDefault(Extension, ASSOCIATIONTYPE.AT_FILEEXTENSION, ASSOCIATIONLEVEL.AL_EFFECTIVE, out var progId);

            var length = 1024u;
            var executable = new StringBuilder((int)length);
            // ASSOCSTR_EXECUTABLE of the ProgID's open verb.
            if (AssocQueryString(0, 2, progId, "open", executable, ref length) != 0)
                return false;

            return string.Equals(Path.GetFullPath(executable.ToString()), Environment.ProcessPath, StringComparison.OrdinalIgnoreCase);
        } catch (Exception) {
            return false;
        }
    }

    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int AssocQueryString(int flags, int str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);

    [ComImport]
    [Guid("4e530b0a-e611-4c77-a3ac-9031d022281b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IApplicationAssociationRegistration {
        void QueryCurrentDefault([MarshalAs(UnmanagedType.LPWStr)] string pszQuery, ASSOCIATIONTYPE atQueryType,
            ASSOCIATIONLEVEL alQueryLevel, [MarshalAs(UnmanagedType.LPWStr)] out string ppszAssociation);
    }
}
