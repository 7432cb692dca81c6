/*
 * Converts a batch of Office files to PDF and tracks the results. The constructor checks once
 * whether Office is installed. For each file, ProcessBatchFileAsync records the file's Office
 * type, sets the trigger and the output path from the file location selector, and runs the
 * conversion. It then maps cancellation, failure or success onto the file's ConversionState, and
 * tracks failures one by one. BatchProcessed sends one summary event built from the recorded type
 * counts.
 */
using System.Threading.Tasks;
using ObvaBex.Desktop.Tracking;
using Obvabex.Application.Helpers;
using Obvabex.Application.Services;
using Obvabex.Application.Services.OfficeToPdfConversion;
using Obvabex.Application.Services.Conversion;
using System.Threading;
using Obvabex.Application.Modules.BatchTools;
using pdftron.PDF;
using Obvabex.Application.Models;
using Obvabex.Translations;
using System.Collections.Generic;
using System.IO;

namespace Obvabex.Application.Modules.EditingTools;

public class OfficeToPdfConversionViewModel : EditingToolViewModelBase
{
    private bool _isOfficeInstalled;

    public bool IsOfficeInstalled
    {
        get => _isOfficeInstalled;
        set => Set(ref _isOfficeInstalled, value);
    }

    private readonly IConversionService _conversionService;

    private List<int> _extensionTypesCount = new();

    public OfficeToPdfConversionViewModel(IConversionService conversionService, ITrackingService trackingService, IDocumentStorageService documentStorageService, BatchProcessViewModel parent) 
        : base(SidePanelType.BatchConvertOfficeToPdf, conversionService.SessionService, conversionService.NotificationService, trackingService, conversionService.ModalService, documentStorageService, parent)
    {
        _conversionService = conversionService;
        IsOfficeInstalled = _conversionService.OfficeToPdfConversionService.CheckOfficeInstalled();
    }

    protected override async Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, object state, CancellationToken cancellationToken)
    {
        // Must run before the conversion so the counts exist when BatchProcessed builds its
        // summary.
        CheckExtensionType(document);

        var convertedOffice = document as ConvertedOffice;

        convertedOffice.ConversionTrigger = "batch";
        // FileLocationSelector is never null here, because BatchConvertOfficeToPdf is one of the
        // types that get a selector in the base class.
        convertedOffice.FileLocationType = FileLocationSelector.FileLocationType;
        // The output path uses the ".pdf" extension and the "_converted" suffix as passed to the
        // selector.
        convertedOffice.ConvertedFilePath = FileLocationSelector.GetConvertedFilePath(document, ".pdf", "_converted");
        convertedOffice.ConvertedFileName = Path.GetFileName(convertedOffice.ConvertedFilePath);

        var conversionResult = await _conversionService.OfficeToPdfConversionService.ConvertOfficeToPdf(convertedOffice, cancellationToken);

        // Cancellation is checked first. A cancelled file is marked failed without a failure
        // reason and without a tracking event.
        if (cancellationToken.IsCancellationRequested)
        {
            convertedOffice.ConversionState = ConversionState.Failed;
        }
        else if (conversionResult.IsFailed)
        {
            // Only failed conversions are tracked one by one here, and successes appear only in
            // the batch summary.
            TrackConversion(conversionResult);

            convertedOffice.FailureReason = Resource.BatchConvert_Failure_Generic;
            convertedOffice.ConversionState = ConversionState.Failed;
        }
        else
        {
            convertedOffice.ConversionState = ConversionState.Processed;
        }

        return convertedOffice.ConversionState;
    }

    private void TrackConversion(ConversionResult conversionResult)
    {
        var convertedOffice = conversionResult.ConvertedDocument as ConvertedOffice;

        TrackEventAsyncCommand.Execute(Event.Tool.OfficeConverted(
            convertedOffice.GetExtensionType().ToString(),
            convertedOffice.ConversionTrigger,
            convertedOffice.SourceFileSize,
            convertedOffice.ConvertedPdfPageCount,
            conversionResult.ElapsedMilliseconds,
            conversionResult.IsFailed, conversionResult.ExceptionMessage
            ));
    }

    protected override void BatchProcessed(int processed, int failed, int duration, object state)
    {
        // The event gets the extension summary, the "batch" trigger, the processed count, the
        // duration, whether Office is installed, and whether any file failed.
        TrackEventAsyncCommand.Execute(Event.Tool.BatchOfficeToPdfConverted(GetProcessInformation(), 
            "batch", processed, duration, IsOfficeInstalled, failed > 0));
    }

    private void CheckExtensionType(ConvertedDocument convertedDocument)
    {
        // The list is rebuilt on every call, so it holds the counts for the most recent document
        // only. For example, a Word file gives [1, 0, 0].
        _extensionTypesCount = new List<int>(3);
        var wordCount = 0;
        var excelCount = 0;
        var pptCount = 0;

        // A document that is not a ConvertedOffice, or an Office type outside these three, leaves
        // all counts at 0.
        if (convertedDocument is ConvertedOffice convertedOffice)
        {
            switch (convertedOffice.GetExtensionType())
            {
                case OfficeSoftware.Word:
                    wordCount++;
                    break;
                case OfficeSoftware.Excel:
                    excelCount++;
                    break;
                case OfficeSoftware.PowerPoint:
                    pptCount++;
                    break;
            }
        }

        _extensionTypesCount.Add(wordCount);
        _extensionTypesCount.Add(excelCount);
        _extensionTypesCount.Add(pptCount);
    }

    private string GetProcessInformation()
    {
        // Reads the three entries as Word, Excel and PowerPoint. For example, [1, 0, 0] gives
        // "w:1/e:0/p:0".
        return $"w:{_extensionTypesCount[0]}/e:{_extensionTypesCount[1]}/p:{_extensionTypesCount[2]}";
    }
}
