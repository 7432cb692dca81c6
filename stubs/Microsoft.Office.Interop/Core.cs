// Stand-in for office.dll (Microsoft.Office.Core): the shared Office enums that the PowerPoint
// interop takes.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
