// Stands in for pdftron.PDF.Font: a font for Stamper. A TrueType file is served to PDFsharp by
// the stand-in's font resolver; a file that is not there leaves the default font.
namespace pdftron.PDF;

public class Font
{
    private Font(string familyName)
    {
        FamilyName = familyName;
    }

    internal string FamilyName { get; }

    public static Font CreateTrueTypeFont(PDFDoc doc, string font_path)
    {
        PDFNet.EnsureInitialized();
        // Paths written for Windows (with backslashes) are also tried with this system's separator.
        var path = File.Exists(font_path) ? font_path : font_path.Replace('\\', Path.DirectorySeparatorChar);
        return new Font(File.Exists(path) ? FontResolver.Instance.Register(path) : FontResolver.DefaultFace);
    }
}
