/*
 * Mirror the Win32 POINT and RECT layouts as plain ints. Sequential layout keeps the fields in
 * declared order for interop marshalling.
 */
using System.Runtime.InteropServices;

namespace Obvabex.Application.Controls.Tabs.Utilities
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
