/*
 * Conversion modes whose numbers differ from ConversionType; for example, Pptx is 2 here and 3
 * there.
 */
namespace Obvabex.Application.Services.Conversion
{
    public enum PdfConversionToMode
    {
        Pdf = 0,
        Docx = 1,
        Pptx = 2,
        Xlsx = 3,
        Jpeg = 4,
        Basic = 5,
        Strong = 6,
        Png = 7
    }
}
