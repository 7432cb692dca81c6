/*
 * Describes a conversion from PDF to another format, or a compression when the mode is Basic or
 * Strong. The icon comes from the output path, then from the source path, and then from the mode.
 * A protected PDF keeps its lock icon even after a failure. The messages name the target format.
 */
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Translations;
using System.IO;

namespace Obvabex.Application.Services.Conversion;

public class ConvertedPdf : ConvertedDocument
{
    public OutputType OutputType { get; set; }
    public int PdfPageCount { get; set; }
    public bool IsProtected { get; set; }

    /// <summary>
    /// Hides the base property with separate storage. A value set through a ConvertedDocument
    /// reference is not seen here, and every method below reads only this property.
    /// </summary>
    public new PdfConversionToMode ConversionMode { get; set; }

    protected override string GetImageFormat()
    {
        // A protected file that failed falls through, so it can still reach the lock icon below.
        if (ConversionState == ConversionState.Failed && !IsProtected)
        {
            return "Unknown-Format-40";
        }

        // When the output path is an existing folder, the folder icon is chosen before any
        // extension check.
        if (Directory.Exists(ConvertedFilePath))
        {
            return "Folder-40";
        }

        var inputFileExtension = Path.GetExtension(string.IsNullOrEmpty(ConvertedFilePath) ? SourceFilePath : ConvertedFilePath).ToLowerInvariant();
        // When the extension is missing or unknown, the icon falls back to the target mode. For
        // example, an output path with no extension and mode Pptx gives the PPT icon.
        return inputFileExtension switch
        {
            ".docx" => "Doc-Format-40",
            ".pptx" => "Ppt-Format-40",
            ".xlsx" => "Xls-Format-40",
            ".jpg" => "Jpg-Format-40",
            ".pdf" when !IsProtected => "Pdf-Format-40",
            ".pdf" => "Lock-Format-40",
            _ => ConversionMode switch
            {
                PdfConversionToMode.Docx => "Doc-Format-40",
                PdfConversionToMode.Pptx => "Ppt-Format-40",
                PdfConversionToMode.Xlsx => "Xls-Format-40",
                PdfConversionToMode.Jpeg => "Jpg-Format-40",
                _ => "Unknown-Format-40"
            }
        };
    }

    public override string GetErrorMessage(ConversionResult result)
    {
        // The no-tables text is passed through only for an Excel target, and only when the
        // exception message equals that text exactly.
        if (ConversionMode == PdfConversionToMode.Xlsx && result.ExceptionMessage == Resource.NoTablesExcel)
        {
            return Resource.NoTablesExcel;
        }
        return base.GetErrorMessage(result);
    }

    /// <summary>
    /// For example, mode Docx gives "DOCX".
    /// </summary>
    public override string GetConvertedExtension() => ConversionMode.ToString().ToUpper();
    public override string GetSuccessMessage()
    {
        if (ConversionMode is PdfConversionToMode.Basic or PdfConversionToMode.Strong)
        {
            return Resource.Compress_Finished_SingleFile;
        }
        return string.Format(Resource.ProcessingViewModel_ConvertedParagraph, "PDF", ConversionMode.ToString().ToUpper());
    }
}
