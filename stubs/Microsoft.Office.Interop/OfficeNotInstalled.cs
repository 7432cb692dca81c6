// Stand-in for the Microsoft Office COM servers (Word, Excel, PowerPoint) that the interop
// assemblies start: Office is a host program and is not rebuilt. This machine has no Office, so
// creating an Application fails as COM does when the class is not registered.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop
{
    internal static class OfficeNotInstalled
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public static COMException Exception(string progId) =>
            new COMException($"Retrieving the COM class factory for component {progId} failed due to the following error: 80040154 Class not registered (REGDB_E_CLASSNOTREG).", REGDB_E_CLASSNOTREG);
    }
}
