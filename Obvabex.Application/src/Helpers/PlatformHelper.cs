/*
 * Picks Finder-style menu labels when AppModelManager reports Wine, and checks whether a WebView2
 * runtime can be found.
 */
using System.Windows.Input;
using ObvaBex.Desktop.Extensions;
using Microsoft.Web.WebView2.Core;
using Obvabex.Translations;

namespace Obvabex.Application.Helpers;

public static class PlatformHelper
{
    public static string ShowInFolder => AppModelManager.IsWine() ? Resource.ShowInFinder : Resource.ShowInFolder;

    public static string OpenFolder => AppModelManager.IsWine() ? Resource.OpenInFinder : Resource.OpenFolder;

    public static ModifierKeys ControlKey => AppModelManager.IsWine() ? ModifierKeys.Control : ModifierKeys.Control;
    
    public static bool IsWebView2Available()
    {
        try
        {
            // This returns null when no runtime is installed, and any exception is also reported
            // as unavailable.
            string versionInfo = CoreWebView2Environment.GetAvailableBrowserVersionString();
            if (versionInfo != null)
            {
                return true;
            }
        }
        catch
        {
            // something went wrong, should not happen but mark as not found
        }
        
        return false;
    }
}
