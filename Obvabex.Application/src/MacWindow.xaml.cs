/*
 * A WPF window that registers with the shared window manager and uses the Desktop Window Manager
 * to shape its frame. Once its native handle exists, it asks for rounded corners and turns off
 * open and close animations when Tag holds a Point. On closing it sets that animation flag again
 * from Tag, then lets the MainViewModel decide whether the close goes ahead.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Obvabex.Application.Controls.Tabs;
using Obvabex.Application.Helpers;
using Obvabex.Application.Models;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application;

public partial class MacWindow : Window, ITabWindow
{
    #region Helpers
    
    /// <summary>
    /// Native call that writes one DWM attribute, passing the value by reference along with its
    /// size in bytes.
    /// </summary>
    [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern long DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref int pvAttribute,
        int cbAttribute);
    
    private const int DWMWCP_ROUND = 2;
    
    #endregion
    
    #region Properties
    
    /// <summary>
    /// Gets the ViewModel associated with the current object.
    /// </summary>
    public MainViewModel ViewModel => DataContext as MainViewModel;
    /// <summary>
    /// Gets the tabs host control for the current object.
    /// </summary>
    public ShellTabControl TabsHost => View.TabsHost;
    /// <summary>
    /// Gets the height of the title bar in pixels.
    /// </summary>
    public int TitleBarHeight => (int)SystemParameters.WindowCaptionHeight;
    
    #endregion
    

    public MacWindow()
    {
        InitializeComponent();
        
        MultipleWindowManager.Current.AddWindow(this);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        // The handle is valid here because WPF creates the native window before raising
        // SourceInitialized.
        var hWnd = new WindowInteropHelper(this).Handle;
        var dwAttribute = Tag is Point ? 1 : 0;
        var setting = DWMWCP_ROUND;
        DwmSetWindowAttribute(hWnd, DWMWINDOWATTRIBUTE.DWMWA_TRANSITIONS_FORCEDISABLED, ref dwAttribute, Marshal.SizeOf(dwAttribute));
        DwmSetWindowAttribute(hWnd, DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, ref setting, Marshal.SizeOf(setting));

        base.OnSourceInitialized(e);
    }
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        var hWnd = new WindowInteropHelper(this).Handle;
        // This tests Tag for boolean true, not for a Point as OnSourceInitialized does, so any
        // other Tag turns animations back on.
        var dwAttribute = Tag is true ? 1 : 0;
        DwmSetWindowAttribute(hWnd, DWMWINDOWATTRIBUTE.DWMWA_TRANSITIONS_FORCEDISABLED, ref dwAttribute, Marshal.SizeOf(dwAttribute));
        
        // Without a MainViewModel the method returns before base.OnClosing, and the close is not
        // canceled.
        if (DataContext is not MainViewModel vm)
            return;

        if (!vm.CanCloseWindow)
        {
            // The close is canceled exactly when TryCloseWindow returns true.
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
    /// The numbers match the native DWMWINDOWATTRIBUTE values, so members go straight to the native
    /// call.
    /// </summary>
    private enum DWMWINDOWATTRIBUTE : uint
    {
        DWMWA_TRANSITIONS_FORCEDISABLED = 3,
        DWMWA_WINDOW_CORNER_PREFERENCE = 33
    }
    
    #endregion
}
