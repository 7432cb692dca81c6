/*
 * Wraps a native library handle loaded through kernel32: Load opens it by path, GetFunction turns
 * an export into a typed delegate, and Close or Dispose frees it, with failures shown as null
 * returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Obvabex.Desktop.Services
{
    internal class UnmanagedLibrary : IDisposable
    {
        private UnmanagedLibrary()
        {
            libraryHandle = IntPtr.Zero;
        }

        private IntPtr libraryHandle;

        /// <summary>
        /// Returns null, not an exception, when LoadLibraryExA fails; GetLastError called straight
        /// after gives the reason.
        /// </summary>
        public static UnmanagedLibrary Load(string path)
        {
            UnmanagedLibrary libWrapper = new UnmanagedLibrary();
            libWrapper.libraryHandle = Win32.LoadLibrary(path);
            if (libWrapper.libraryHandle == IntPtr.Zero)
                return null;

            return libWrapper;
        }

        public IntPtr GetProcAddress(string procName)
        {
            return Win32.GetSymbolAddress(libraryHandle, procName);
        }

        /// <summary>
        /// Returns null when the export is not found; the delegate calls into the loaded module, so
        /// it must not be used after Close.
        /// </summary>
        public TDelegate GetFunction<TDelegate>(string procName) where TDelegate : class
        {
            IntPtr ptr = GetProcAddress(procName);
            if (ptr != IntPtr.Zero)
                return Marshal.GetDelegateForFunctionPointer(ptr, typeof(TDelegate)) as TDelegate;
            return null;
        }

        /// <summary>
        /// The handle is cleared before FreeLibrary, so a second Close or Dispose returns 0 without
        /// freeing twice; otherwise it returns FreeLibrary's result, nonzero on success.
        /// </summary>
        internal int Close()
        {
            if (libraryHandle == IntPtr.Zero)
                return 0;

            IntPtr handleCopy = libraryHandle;
            libraryHandle = IntPtr.Zero;
            return Win32.CloseLibrary(handleCopy);
        }

        public void Dispose()
        {
            Close();
        }

        internal static string GetLastError()
        {
            return Win32.GetLastError();
        }

        static class Win32
        {
            /// <summary>
            /// With a full path, this flag makes Windows look for the library's own dependencies in
            /// its directory first.
            /// </summary>
            const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x8;

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
            private static extern IntPtr LoadLibraryExA(string lpFileName, IntPtr hReservedNull, uint dwFlags);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern IntPtr GetProcAddress([In] IntPtr hModule, [In][MarshalAs(UnmanagedType.LPStr)] string lpProcName);

            [DllImport("kernel32", CharSet = CharSet.Ansi)]
            private static extern int FreeLibrary(IntPtr hModule);

            internal static IntPtr LoadLibrary(string path)
            {
                return LoadLibraryExA(path, IntPtr.Zero, LOAD_WITH_ALTERED_SEARCH_PATH);
            }

            internal static IntPtr GetSymbolAddress(IntPtr libraryHandle, string symbolName)
            {
                return GetProcAddress(libraryHandle, symbolName);
            }

            internal static int CloseLibrary(IntPtr libraryHandle)
            {
                return FreeLibrary(libraryHandle);
            }

            /// <summary>
            /// Reads the code saved by the last P/Invoke declared with SetLastError, such as
            /// LoadLibraryExA, so it must run before another such call overwrites it.
            /// </summary>
            internal static string GetLastError()
            {
                var errorMessage = Marshal.GetLastWin32Error();
                return new System.ComponentModel.Win32Exception(errorMessage).Message;
            }
        }
    }
}
