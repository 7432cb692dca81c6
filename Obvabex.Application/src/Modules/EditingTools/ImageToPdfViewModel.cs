using Obvabex.Application.Helpers;
using Obvabex.Application.Modules.BatchTools;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Interfaces;
using ObvaBex.Desktop.Tracking;
using Obvabex.Translations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Modules.EditingTools;

/// <summary>
/// Turns the images of the batch into one PDF, or into one PDF per image. The images are collected
/// file by file and converted together once the batch has run, as merge does.
/// </summary>
public class ImageToPdfViewModel : EditingToolViewModelBase
{
    private readonly IImageToPdfService _imageToPdfService;
    private List<ConvertedDocument> _images;
    private PageSize _pageSize;
    private PageOrientation _pageOrientation;
    private bool _eachImageAsSeparatePdf;

    /// <summary>
    /// The selected entry is the command's state.
    /// </summary>
    public ObservableCollection<ImageConversionModel> MarginList { get; } = new ObservableCollection<ImageConversionModel>
    {
        new ImageConversionModel { Margins = MarginSize.NoMargin, Header = Resource.MarginNone, Trigger = "batch", IsSelected = true },
        new ImageConversionModel { Margins = MarginSize.SmallMargin, Header = Resource.MarginNarrow, Trigger = "batch" },
        new ImageConversionModel { Margins = MarginSize.BigMargin, Header = Resource.MarginWide, Trigger = "batch" },
    };

    public PageSize PageSize
    {
        get => _pageSize;
        set => Set(ref _pageSize, value);
    }

    public PageOrientation PageOrientation
    {
        get => _pageOrientation;
        set => Set(ref _pageOrientation, value);
    }

    public bool EachImageAsSeparatePdf
    {
        get => _eachImageAsSeparatePdf;
        set => Set(ref _eachImageAsSeparatePdf, value);
    }

    public ImageToPdfViewModel(IImageToPdfService imageToPdfService, ITrackingService trackingService, IDocumentStorageService documentStorageService, BatchProcessViewModel parent)
        : base(SidePanelType.BatchImageToPdf, imageToPdfService.SessionService, imageToPdfService.NotificationService, trackingService, imageToPdfService.ModalService, documentStorageService, parent)
    {
        // The images are collected in list order, so one file at a time.
        _degreeOfParallelism = 1;
        _imageToPdfService = imageToPdfService;
    }

    protected override Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, object state, CancellationToken cancellationToken)
    {
        if (!File.Exists(document.SourceFilePath))
        {
            return Task.FromResult(ConversionState.Failed);
        }

        // PrepareMultipleFiles creates this list. Because files run one at a time, the adds need
        // no lock.
        _images.Add(document);

        return Task.FromResult(ConversionState.Processed);
    }

    protected override void BatchProcessed(int processed, int failed, int duration, object state)
    {
        // A missing or foreign state falls back to no margins.
        var margins = (state as ImageConversionModel)?.Margins ?? MarginSize.NoMargin;
        var options = new ImageConvertOptions(PageSize, PageOrientation, EachImageAsSeparatePdf, margins);

        try
        {
            // The conversion runs only when processed exceeds failed; with 2 processed and 2
            // failed, no file is written and only the event is tracked.
            if (processed > failed)
            {
                _images.ForEach(i => i.FileLocationType = FileLocationSelector.FileLocationType);
                // The first image decides the output name and folder for the whole result.
                var savePath = FileLocationSelector.GetConvertedFilePath(_images.First(), ".pdf");
                // BatchProcessed is synchronous, so it blocks here until the conversion returns.
                var savedFiles = _imageToPdfService.ImageToPdfConverter.ConvertFromImage(_images.Select(i => i.SourceFilePath).ToList(), savePath, options).GetAwaiter().GetResult();

                if (EachImageAsSeparatePdf)
                {
                    // One PDF per image, in the order of the images.
                    for (var i = 0; i < savedFiles.Count && i < _images.Count; i++)
                    {
                        // The loop stops at the shorter list, so images beyond the returned files
                        // keep their previous output fields.
                        _images[i].ConvertedFilePath = savedFiles[i];
                        _images[i].ConvertedFileName = Path.GetFileName(savedFiles[i]);
                        _images[i].ConvertedFileSize = savedFiles[i].GetFileSizeInBytes();
                        _images[i].ConvertedFileSizeText = savedFiles[i].GetFileSize();
                    }
                }
                else
                {
                    var document = new ConvertedPdf
                    {
                        SourceFilePath = savePath,
                        ConversionMode = PdfConversionToMode.Pdf,
                        ConversionTrigger = "batch",
                        ConvertedFileSize = savePath.GetFileSizeInBytes(),
                        ConvertedFileSizeText = savePath.GetFileSize(),
                        ConvertedFilePath = savePath,
                        ConvertedFileName = Path.GetFileName(savePath),
                        ConversionState = ConversionState.Processed,
                    };

                    // The merged PDF replaces every entry, so the batch shows a single result.
                    ConvertedDocumentList.Clear();
                    ConvertedDocumentList.Add(document);
                }
            }
        }
        catch (Exception)
        {
            // A conversion error is counted as an extra failure, so the tracked event reports it.
            failed++;
        }
        finally
        {
            // Clearing the list, even after an error, lets PrepareMultipleFiles accept the next
            // run.
            _images = null;
        }

        // failed > 0 marks the event as failed, including the extra failure counted in the catch
        // above.
        TrackEventAsyncCommand.Execute(Event.Tool.BatchImageToPdfConverted($"{PageSize}/{PageOrientation}/{margins}".ToLower(), "batch", processed, duration,
            EachImageAsSeparatePdf, failed > 0));
    }

    protected override bool PrepareMultipleFiles()
    {
        // A list already being filled means a conversion is running, so a second start is refused.
        if (_images != null)
        {
            return false;
        }

        _images = new List<ConvertedDocument>();

        return true;
    }
}
