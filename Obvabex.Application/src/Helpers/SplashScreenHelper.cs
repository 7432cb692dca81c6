/*
 * Shows a splash image matched to the primary monitor's scale, choosing among images named by
 * scale percentage.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using ObvaBex.Desktop.Extensions;

namespace Obvabex.Application.Helpers;

class SplashScreenHelper
{
    [DllImport("User32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

    [DllImport("Shcore.dll")]
    private static extern void GetScaleFactorForMonitor(IntPtr hMon, out int pScale);

    private const int MONITOR_DEFAULTTOPRIMARY = 1;

    public static void Show()
    {
        var screenScale = GetScaleFactor();
        var screen = new SplashScreen($"Resources/SplashScreen.scale-{screenScale}.png");
        // The splash screen closes automatically once the app has loaded and stays topmost until
        // then.
        screen.Show(true, true);
    }

    private static int GetScaleFactor()
    {
        const int defaultScaleFactor = 100;
        // On Windows 7 the Shcore call is skipped and the 100 image is used.
        if (AppModelManager.IsWindows7())
        {
            return defaultScaleFactor;
        }

        var displayResolutionScales = new[] { 100, 125, 150, 200, 400 };
        var scaleFactor = defaultScaleFactor;
        
        // A null window with the primary-monitor flag asks for the primary monitor's scale in
        // percent.
        GetScaleFactorForMonitor(MonitorFromWindow(IntPtr.Zero, MONITOR_DEFAULTTOPRIMARY), out int displayResolutionScale);
        
        int difference = int.MaxValue;
        // Picks the nearest listed scale, and a strict < keeps the earlier one on a tie. So 175
        // gives 150, and so does 140, producing "SplashScreen.scale-150.png".
        foreach (var resolutionScale in displayResolutionScales)
        {
            int diff = Math.Abs(displayResolutionScale - resolutionScale);
            if (diff < difference)
            {
                difference = diff;
                scaleFactor = resolutionScale;
            }
        }

        return scaleFactor;
    }
}
