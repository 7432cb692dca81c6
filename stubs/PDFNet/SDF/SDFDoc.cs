// Stands in for pdftron.SDF.SDFDoc: only its save options are used (PDFDoc.Save).
namespace pdftron.SDF;

public static class SDFDoc
{
    [Flags]
    public enum SaveOptions
    {
        e_compatibility = 32
    }
}
