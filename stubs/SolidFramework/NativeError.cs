// Stand-in for SolidFramework.Interop.NativeError of the SolidFramework SDK: the status code its
// native functions return.
namespace SolidFramework.Interop
{
    public enum NativeError
    {
        Success = 0
    }
}
