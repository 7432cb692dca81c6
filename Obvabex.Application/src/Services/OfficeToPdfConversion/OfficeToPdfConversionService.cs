/*
 * Converts an Office document to PDF inside the shared conversion pipeline. ConversionStrategy
 * would use the local Office converter when CheckOfficeInstalled is true. That check returns
 * false, so every run goes through the file task service, with a tool chosen from the source
 * extension. The task's progress callback writes the percentage and the state onto the document.
 * ValidateResult then reads the returned path: null marks the result failed with the default
 * message, and any other path is copied onto the result's document.
 */
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Models;
using Obvabex.Application.Services.OfficeToPdfConversion.Interfaces;
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Desktop.Services.Models;
using Obvabex.Translations;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Services.OfficeToPdfConversion;

public class OfficeToPdfConversionService : DocumentConversionService<ConvertedOffice>, IOfficeToPdfConversionService
{
    private readonly IFileTaskService _fileTaskService;
    private readonly IOfficeToPdfConverter _officeToPdfConverter;

    public OfficeToPdfConversionService(IOfficeToPdfConverter officeToPdfConverter
        , IFileTaskService fileTaskService)
    {
        _officeToPdfConverter = officeToPdfConverter;
        _fileTaskService = fileTaskService;
    }

    public Task<ConversionResult> ConvertOfficeToPdf(ConvertedOffice convertedOfficeToPdf, CancellationToken cancellationToken) => Convert(convertedOfficeToPdf, cancellationToken: cancellationToken);

    protected override async Task<ConvertedFileInfo> ConversionStrategy(ConvertedOffice convertedDocument, CancellationToken cancellationToken)
    {
        if (CheckOfficeInstalled())
        {
            return new ConvertedFileInfo
            {
                FilePath = await _officeToPdfConverter.ConvertFromOffice(convertedDocument.SourceFilePath,
                    convertedDocument.ConvertedFilePath)
            };
        }

        // The task reads the source path and writes to the output path that the document already
        // holds.
        FileTask fileTask = new()
        {
            Path = convertedDocument.SourceFilePath,
            OutputPath = convertedDocument.ConvertedFilePath,
            Tool = GetFileTaskTool(convertedDocument)
        };
        
        var success = await _fileTaskService.RunTaskAsync(fileTask, (fileTaskStatus, progressPercentage) =>
        {
            // The percentage is stored before the cancellation check, so the last reported value
            // is kept even when the state becomes Failed.
            convertedDocument.Percentage = progressPercentage;
            if (cancellationToken.IsCancellationRequested)
            {
                convertedDocument.ConversionState = ConversionState.Failed;
                return;
            }

            // Upload and download switch the state only after a positive percentage, so a 0%
            // report keeps the previous state. A processing report switches at once, and any other
            // status leaves the state unchanged.
            if (fileTaskStatus == FileTaskStatus.Uploading && progressPercentage > 0)
            {
                convertedDocument.ConversionState = ConversionState.Uploading;
            }
            else if (fileTaskStatus == FileTaskStatus.Processing)
            {
                convertedDocument.ConversionState = ConversionState.Processing;
            }
            else if (fileTaskStatus == FileTaskStatus.Downloading && progressPercentage > 0)
            {
                convertedDocument.ConversionState = ConversionState.Downloading;
            }
        }, cancellationToken);

        // The task reports only success, so the output path is the one that was requested. A
        // failed run returns null, which ValidateResult reads as failure.
        return new ConvertedFileInfo
        {
            FilePath = success ? convertedDocument.ConvertedFilePath : null
        };
    }

    protected override void ValidateResult(ConversionResult result, ConvertedFileInfo convertedFileInfo)
    {
        if (convertedFileInfo.FilePath == null)
        {
            result.IsFailed = true;
            result.ExceptionMessage = Resource.Exception_DefaultMessage;
            return;
        }

        result.IsFailed = false;
        // This requires result.ConvertedDocument to be non-null; otherwise this line throws.
        result.ConvertedDocument.ConvertedFilePath = convertedFileInfo.FilePath;
    }

    /// <summary>
    /// Word, and any unmatched type, use the WordToPdf tool.
    /// </summary>
    private FileTaskTool GetFileTaskTool(ConvertedDocument convertedDocument)
    {
        var tool = FileTaskTool.WordToPdf;
        if (convertedDocument is ConvertedOffice convertedOfficeToPdf)
        {
            // For example, "report.xlsx" gives Excel and then ExcelToPdf. An extension outside the
            // six makes GetExtensionType throw before any tool is picked.
            tool = convertedOfficeToPdf.GetExtensionType() switch
            {
                OfficeSoftware.Word => FileTaskTool.WordToPdf,
                OfficeSoftware.Excel => FileTaskTool.ExcelToPdf,
                OfficeSoftware.PowerPoint => FileTaskTool.PowerPointToPdf,
                _ => tool
            };
        }
        return tool;
    }

    public bool CheckOfficeInstalled() => false;
}
