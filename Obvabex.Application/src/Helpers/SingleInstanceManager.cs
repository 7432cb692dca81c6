/*
 * Lets only one instance of the app run and forwards a later instance's command-line arguments to
 * it. The constructor takes a named mutex built from the assembly name and app GUID, and the first
 * creator holds it until AddHook hooks its window and releases it. A later instance waits for that
 * mutex, broadcasts a registered window message, and learns the main window handle from the reply
 * in SendCallback. Run then either shows the window in the first instance, or restores that window
 * and sends the arguments as JSON in WM_COPYDATA, which MessageHook decodes and raises as
 * ArgumentsReceived.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace Obvabex.Application.Helpers;

public class SingleInstanceManager : IDisposable
{
    /// <summary>
    /// This is serialized to JSON for WM_COPYDATA, and the GUID lets the receiver ignore packets
    /// from other apps that use the same data tag.
    /// </summary>
    struct ArgumentsPacket
    {
        public Guid AppGuid { get; set; }
        public string[] Arguments { get; set; }
    }

    public delegate void ArgumentsHandler(string[] args);

    [DllImport("user32")]
    private static extern uint RegisterWindowMessage(string message);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool SendMessageCallback(
        int hWnd,
        uint Msg,
        UIntPtr wParam,
        IntPtr lParam,
        SendMessageDelegate lpCallBack,
        UIntPtr dwData
    );

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern int IsIconic(IntPtr hWnd);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern int ShowWindowAsync(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern int SetForegroundWindow(IntPtr hWnd);

    public event ArgumentsHandler ArgumentsReceived;

    private const int HWND_BROADCAST = 0xffff;
    private const int SW_RESTORE = 0x09;
    private const int WM_COPYDATA = 0x4A;
    public const int COPYDATA_TYPE_ARGUMENTS = 19960701;

    readonly Guid _appGuid;
    private IntPtr _hWndMain = IntPtr.Zero;
    /// <summary>
    /// Starts at zero with a maximum of one, and SendCallback releases it once a window answers the
    /// broadcast.
    /// </summary>
    private readonly SemaphoreSlim _mainWindowFound = new(0, 1);
    /// <summary>
    /// True while this process holds the mutex as its creator, and set true outright when
    /// single-instance checks are disabled, which makes Run show the window directly.
    /// </summary>
    private bool _owned;
    private Mutex _mutex;
    private HwndSource _hWndSource;
    /// <summary>
    /// Registered from the assembly name and GUID, so each app gets its own message id; the same
    /// value also serves as the reply that identifies the main window.
    /// </summary>
    private readonly uint UWM_ARE_YOU_ME;

    private void SendCallback(IntPtr hWnd, uint uMsg, UIntPtr dwData, uint lResult)
    {
        // Only a window whose hook answered with the message id itself is taken as the running
        // instance.
        if (lResult == UWM_ARE_YOU_ME)
        {
            _hWndMain = hWnd;
            _mainWindowFound.Release();
        }
    }

    public SingleInstanceManager(Guid appGuid, bool enabled)
    {
        if (!enabled)
        {
            _owned = true;
            return;
        }

        string name = Assembly.GetExecutingAssembly().GetName().Name;

        _appGuid = appGuid;

        // The createdNew result goes into _owned: true means this process made the mutex and holds
        // it, and false means another instance already exists.
        _mutex = new Mutex(true, name + _appGuid, out _owned);
        UWM_ARE_YOU_ME = RegisterWindowMessage(name + appGuid);

        if (_owned) return;

        // Blocks until the first instance releases the mutex in AddHook, that is, after its window
        // is hooked and can answer the broadcast.
        _mutex.WaitOne();
        SendMessageCallback(HWND_BROADCAST,
            UWM_ARE_YOU_ME,
            UIntPtr.Zero,
            IntPtr.Zero,
            SendCallback,
            UIntPtr.Zero);
        // Blocks until a window replies through SendCallback, or 10 seconds when none does.
        _mainWindowFound.Wait(TimeSpan.FromSeconds(10));
        // Released right away so any further instance can also get past the wait.
        _mutex.ReleaseMutex();
    }

    public void Dispose()
    {
        // Releases the mutex only while this process still holds it; AddHook clears _owned when it
        // releases the mutex itself.
        if (_owned)
        {
            _owned = false;
            _mutex.ReleaseMutex();
        }

        if (_hWndSource != null)
        {
            _hWndSource.RemoveHook(MessageHook);
            _hWndSource = null;
        }
    }

    public void Run(string[] args, Action<string[]> showWindow)
    {
        if (_owned)
        {
            showWindow(args);
        }
        else
        {
            // If no window answered in time, _hWndMain stays zero and both calls do nothing.
            BringToFront();
            SendCommandLineArgs(args);
        }
    }

    /// <summary>
    /// Moves the message hook from the closing window to the last active window, so arguments can
    /// still be received while a window remains.
    /// </summary>
    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (sender is Window w)
        {
            var h = new WindowInteropHelper(w);
            if (h.Handle == IntPtr.Zero) throw new Exception("Main window must be shown before calling Run");
            _hWndSource = HwndSource.FromHwnd(h.Handle);
            _hWndSource.RemoveHook(MessageHook);
        }

        if (MultipleWindowManager.Current.LastActiveWindow is Window activeWindow)
        {
            AddHook(activeWindow);
        }
    }

    public void AddHook(Window window)
    {
        // Subscribing to Closing lets the hook move to another window when this one closes.
        window.Closing += OnWindowClosing;
        var h = new WindowInteropHelper(window);
        if (h.Handle == IntPtr.Zero) throw new Exception("Main window must be shown before calling Run");
        _hWndSource = HwndSource.FromHwnd(h.Handle);
        _hWndSource.AddHook(MessageHook);
        // Released once, by the first hook; a window re-hooked later no longer owns the mutex.
        if (_owned)
        {
            _owned = false;
            _mutex?.ReleaseMutex();
        }
    }

    void BringToFront()
    {
        if (_hWndMain != IntPtr.Zero)
        {
            if (IsIconic(_hWndMain) != 0)
            {
                ShowWindowAsync(_hWndMain, SW_RESTORE);
            }

            SetForegroundWindow(_hWndMain);
        }
    }

    void SendCommandLineArgs(string[] args)
    {
        if (_hWndMain != IntPtr.Zero)
        {
            // Both the JSON bytes and the COPYDATASTRUCT go into unmanaged memory, because
            // WM_COPYDATA carries a pointer to the structure, which in turn points to the data.
            IntPtr mem = IntPtr.Zero, cbptr = IntPtr.Zero;
            try
            {
                var packet = new ArgumentsPacket { AppGuid = _appGuid, Arguments = args };
                var json = JsonSerializer.Serialize(packet);
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                int cb = bytes.Length;

                mem = Marshal.AllocCoTaskMem(cb);
                Marshal.Copy(bytes, 0, mem, cb);

                COPYDATASTRUCT cds = new COPYDATASTRUCT();
                cds.dwData = COPYDATA_TYPE_ARGUMENTS;
                cds.cbData = cb;
                cds.lpData = mem;

                cbptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(cds));
                Marshal.StructureToPtr(cds, cbptr, true);

                // SendMessage returns only after the target window has handled WM_COPYDATA, so the
                // finally block frees the memory after the receiver has copied it. Any error is
                // swallowed and the arguments are not delivered.
                SendMessage(_hWndMain, WM_COPYDATA, IntPtr.Zero, cbptr);
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (mem != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(mem);
                }

                if (cbptr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(cbptr);
                }
            }
        }
    }

    IntPtr MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        IntPtr result = IntPtr.Zero;

        handled = false;
        if (msg == WM_COPYDATA)
        {
            // lParam points to the sender's structure, so the bytes are copied out into a managed
            // array before they are decoded.
            var cDataStruct = (COPYDATASTRUCT) Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            // dwData tags the payload, and other WM_COPYDATA messages pass through unhandled.
            if (cDataStruct.dwData == COPYDATA_TYPE_ARGUMENTS)
            {
                try
                {
                    byte[] bDataStruct = new byte[cDataStruct.cbData];

                    Marshal.Copy(cDataStruct.lpData, bDataStruct, 0, cDataStruct.cbData);
                    string str = Encoding.UTF8.GetString(bDataStruct);
                    var pkt = JsonSerializer.Deserialize<ArgumentsPacket>(str);
                    // A packet carrying another app's GUID is left unhandled with a result of
                    // zero.
                    if (pkt.AppGuid == _appGuid)
                    {
                        handled = true;
                        ArgumentsReceived?.Invoke(pkt.Arguments);
                        // Returning 1 tells the sender that the message was processed.
                        result = new IntPtr(1);
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }
        else if (msg == UWM_ARE_YOU_ME)
        {
            // Echoing the message id is the reply that SendCallback checks for.
            result = (IntPtr)UWM_ARE_YOU_ME;
            handled = true;
        }

        return result;
    }

    /// <summary>
    /// Mirrors the Win32 COPYDATASTRUCT field order: tag, byte count, then pointer to the data.
    /// </summary>
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    private delegate void SendMessageDelegate(IntPtr hWnd, uint uMsg, UIntPtr dwData, uint lResult);
}
