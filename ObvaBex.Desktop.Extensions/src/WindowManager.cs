/*
 * Brings a window to the foreground through User32 calls. By default it uses the current process's
 * main window handle.
 */
using System.Runtime.InteropServices;

namespace ObvaBex.Desktop.Extensions;

public static class WindowManager {
    /// <summary>
    /// The bringToFront argument is passed on as the force flag.
    /// </summary>
    public static bool Focus(bool bringToFront = false) =>
        Focus(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, bringToFront);

    public static bool Focus(IntPtr hWnd, bool force = false) {
        if (force) {
            ShowWindow(hWnd, 6);
            ShowWindow(hWnd, 9);
        }

        // The result is SetForegroundWindow's, so false means the window did not come to the
        // foreground.
        return SetForegroundWindow(hWnd);
    }

    [DllImport("User32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("User32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
}
