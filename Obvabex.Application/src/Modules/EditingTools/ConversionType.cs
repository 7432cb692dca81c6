/*
 * Conversion targets with fixed values, from Pdf at 0 to Png at 5.
 */
namespace Obvabex.Application.Modules.EditingTools
{
    public enum ConversionType
    {
        Pdf = 0,
        Docx = 1,
        Xlsx = 2,
        Pptx = 3,
        Jpeg = 4,
        Png = 5
    }
}
