/*
 * A MahApps MetroWindow that hosts tabs, joins the shared window manager and gets rounded corners
 * from the Desktop Window Manager. Open and close animations are disabled when Tag holds a Point
 * at handle creation, and again on closing when Tag is true. Activation changes are passed to the
 * hosted View, and closing defers to the MainViewModel. The ITabWindow members are implemented
 * explicitly and forward to the base window.
 */
using System.Windows;
using System.Windows.Interop;

using MahApps.Metro.Controls;
using System.Runtime.InteropServices;
using Obvabex.Application.Models;
using Obvabex.Application.Controls.Tabs;
using Obvabex.Application.Helpers;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application;

public partial class MainWindow : MetroWindow, ITabWindow
{    
    [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern long DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref int pvAttribute,
        int cbAttribute);
    /// <summary>
    /// DWM corner-preference value that requests rounded corners.
    /// </summary>
    private const int DWMWCP_ROUND = 2;

    /// <summary>
    /// Gets the ViewModel associated with this object.
    /// </summary>
    public MainViewModel ViewModel => DataContext as MainViewModel;
    
    /// <summary>
    /// Gets the tab host for this object.
    /// </summary>
    ShellTabControl ITabWindow.TabsHost => View.TabsHost;
    public MainWindow()
    {
        InitializeComponent();
        
        MultipleWindowManager.Current.AddWindow(this);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        // SourceInitialized is the first point where the native handle exists, and Marshal.SizeOf
        // on an int gives 4 bytes.
        var hWnd = new WindowInteropHelper(this).Handle;
        var dwAttribute = Tag is Point ? 1 : 0;
        var setting = DWMWCP_ROUND;
        DwmSetWindowAttribute(hWnd, DWMWINDOWATTRIBUTE.DWMWA_TRANSITIONS_FORCEDISABLED, ref dwAttribute, Marshal.SizeOf(dwAttribute));
        DwmSetWindowAttribute(hWnd, DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, ref setting, Marshal.SizeOf(setting));

        base.OnSourceInitialized(e);
    }

    protected override void OnActivated(EventArgs e)
    {
        // The View is told about activation before the base class raises Activated.
        View.Activate();
        
        base.OnActivated(e);
    }

    protected override void OnDeactivated(EventArgs e)
    {
        View.Deactivate();
        
        base.OnDeactivated(e);
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        var hWnd = new WindowInteropHelper(this).Handle;
        // Tag is checked for true here, not for a Point, so the flag written on close can differ
        // from the one set at startup.
        var dwAttribute = Tag is true ? 1 : 0;
        DwmSetWindowAttribute(hWnd, DWMWINDOWATTRIBUTE.DWMWA_TRANSITIONS_FORCEDISABLED, ref dwAttribute, Marshal.SizeOf(dwAttribute));
        
        // A window without a MainViewModel returns before base.OnClosing and closes uncanceled.
        if (DataContext is not MainViewModel vm)
            return;

        if (!vm.CanCloseWindow)
        {
            // When CanCloseWindow is false, the result of TryCloseWindow decides whether the close
            // is canceled.
            e.Cancel = vm.TryCloseWindow();
        }
        
        base.OnClosing(e);
    }
    
    #region ITabWindow

    Boolean ITabWindow.Activate()
    {
        return base.Activate();
    }

    void ITabWindow.Show()
    {
        base.Show();
    }

    /// <summary>
    /// Taken from MetroWindow's own title bar height.
    /// </summary>
    int ITabWindow.TitleBarHeight => base.TitleBarHeight;

    private enum DWMWINDOWATTRIBUTE : uint
    {
        DWMWA_TRANSITIONS_FORCEDISABLED = 3,
        DWMWA_WINDOW_CORNER_PREFERENCE = 33
    }
    
    #endregion
}
