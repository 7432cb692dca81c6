/*
 * Describes an Office-to-PDF conversion record. The icon comes from the output or source
 * extension, and GetExtensionType picks the Office application from the source extension alone.
 * The output is always labelled PDF.
 */
using Obvabex.Application.Models;
using Obvabex.Application.Services.Conversion;
using System;
using System.IO;

namespace Obvabex.Application.Services.OfficeToPdfConversion;

public class ConvertedOffice : ConvertedDocument
{
    public int ConvertedPdfPageCount { get; set; }

    protected override string GetImageFormat()
    {
        if (ConversionState == ConversionState.Failed)
        {
            return "Unknown-Format-40";
        }
        // This uses the output path once it is set, so after success a ".pdf" output gives the PDF
        // icon.
        string inputFileExtension = Path.GetExtension(string.IsNullOrEmpty(ConvertedFilePath) ? SourceFilePath : ConvertedFilePath).ToLowerInvariant();
        return inputFileExtension switch
        {
            ".doc" or ".docx" => "Doc-Format-40",
            ".ppt" or ".pptx" => "Ppt-Format-40",
            ".xls" or ".xlsx" => "Xls-Format-40",
            ".pdf" => "Pdf-Format-40",
            _ => "Unknown-Format-40"
        };
    }

    public override string GetConvertedExtension() => "PDF";

    public override string GetSuccessMessage() => string.Empty;

    public OfficeSoftware GetExtensionType()
    {
        // The switch has no default arm. Any extension outside the six listed, including none,
        // throws a SwitchExpressionException.
        string inputFileExtension = Path.GetExtension(SourceFilePath).ToLowerInvariant();
        return inputFileExtension switch
        {
            ".doc" or ".docx" => OfficeSoftware.Word,
            ".ppt" or ".pptx" => OfficeSoftware.PowerPoint,
            ".xls" or ".xlsx" => OfficeSoftware.Excel
        };
    }
}
