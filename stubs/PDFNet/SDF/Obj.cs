// Stands in for pdftron.SDF.Obj, here only as the image object that Element.GetXObject hands to
// the Image constructor (an image embedded in a page, read by PdfPig).
using UglyToad.PdfPig.Content;

namespace pdftron.SDF;

public class Obj
{
    internal Obj(IPdfImage image)
    {
        PdfImage = image;
    }

    internal IPdfImage PdfImage { get; }
}
