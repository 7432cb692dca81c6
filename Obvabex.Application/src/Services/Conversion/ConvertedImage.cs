/*
 * Supplies the icon, the output extension and the success message for a conversion record whose
 * output is always labelled PDF.
 */
using System.IO;

namespace Obvabex.Application.Services.Conversion;

public class ConvertedImage : ConvertedDocument
{
    protected override string GetImageFormat()
    {
        if (ConversionState == ConversionState.Failed)
        {
            return "Unknown-Format-40";
        }
        // This uses the output path once it is set, and otherwise the source path. For example,
        // "scan.JPEG" lowers to ".jpeg" and gives the JPG icon.
        string inputFileExtension = Path.GetExtension(string.IsNullOrEmpty(ConvertedFilePath) ? SourceFilePath : ConvertedFilePath).ToLowerInvariant();
        return inputFileExtension switch
        {
            ".jpg" or ".jpeg" => "Jpg-Format-40",
            ".png" => "Png-Format-40",
            ".gif" => "Gif-Format-40",
            ".pdf" => "Pdf-Format-40",
            _ => "Unknown-Format-40"
        };
    }

    public override string GetConvertedExtension() => "PDF";

    public override string GetSuccessMessage() => string.Empty;
}
