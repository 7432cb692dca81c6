/*
 * The entry point hands the command-line arguments to a single-instance manager keyed by a fixed
 * GUID. The manager then calls Start, which builds the WPF App and runs its message loop.
 */
using System.Runtime.InteropServices;
using Obvabex.Application.Helpers;

namespace Obvabex.Application;

public class Program
{
    /// <summary>
    /// Unique identifier of the application.
    /// </summary>
    private static readonly Guid _appGuid = new("{64e90306-fe1a-4643-98b6-b3ac30b2f343}");
        
    /// <summary>
    /// Manages single application instances.
    /// </summary>
    public static readonly SingleInstanceManager Manager = new(_appGuid, true);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    static extern IntPtr GetCommandLine();

    /// <summary>
    /// WPF requires the UI thread to be single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(String[] args)
    {
        Manager.Run(args, Start);
    }

    private static void Start(string[] args)
    {
        var app = new App();
        // This loads the resources declared in App.xaml before Run begins.
        app.InitializeComponent();
        app.Run();
    }
}
