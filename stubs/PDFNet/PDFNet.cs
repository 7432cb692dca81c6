// Stands in for pdftron.PDFNet, the library's entry class. Here it only prepares what the other
// stand-ins share: the font resolver that PDFsharp needs to draw text on every platform.
using PdfSharp.Fonts;

namespace pdftron;

public static class PDFNet
{
    private static readonly object InitLock = new();
    private static bool _initialized;

    internal static void EnsureInitialized()
    {
        lock (InitLock)
        {
            if (_initialized)
                return;
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = FontResolver.Instance;
            _initialized = true;
        }
    }
}
