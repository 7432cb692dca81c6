/*
 * Merges several PDF files into one new PDF chosen through a save dialog. PrepareMultipleFiles
 * asks for the target path and creates an empty document. ProcessBatchFileAsync appends each
 * file's pages to it, optionally followed by a blank page. BatchProcessed drops the trailing blank
 * page, saves the result, publishes it as the single converted document, disposes the merged
 * document and tracks the event. _newPDFDoc is the state shared by these steps.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using pdftron.PDF;
using pdftron.SDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Modules.BatchTools;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.ViewModels;
using ObvaBex.Desktop.Tracking;
using System.IO;
using Microsoft.Win32;

namespace Obvabex.Application.Modules.EditingTools;

public class MergeViewModel : EditingToolViewModelBase
{
    private readonly IMergeService _mergeService;
    private string _filePath;
    private PDFDoc _newPDFDoc;
    private bool _addBlankPages;

    public bool AddBlankPages
    {
        get => _addBlankPages;
        set => Set(ref _addBlankPages, value);
    }

    public MergeViewModel(IMergeService mergeService, ITrackingService trackingService, IDocumentStorageService documentStorageService, BatchProcessViewModel parent)
        : base(SidePanelType.BatchMerge, mergeService.SessionService, mergeService.NotificationService, trackingService, mergeService.ModalService, documentStorageService, parent)
    {
        // Every file appends into the one _newPDFDoc, whose page order follows the order of the
        // calls. A merge needs at least two files.
        _degreeOfParallelism = 1;
        _minimumAmountOfFiles = 2;
        _mergeService = mergeService;
    }

    protected override Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, object state, CancellationToken cancellationToken)
    {
        // A missing source file counts as failed and adds no pages.
        if (!File.Exists(document.SourceFilePath))
        {
            return Task.FromResult(ConversionState.Failed);
        }

        using var tempDoc = new PDFDoc(document.SourceFilePath);

        // Inserting at page count + 1 appends after the current last page. For example, a 5-page
        // result plus a 3-page file gives pages 6 to 8 from the new file.
        _newPDFDoc.InsertPages(_newPDFDoc.GetPageCount() + 1, tempDoc, 1, tempDoc.GetPageCount(), PDFDoc.InsertFlag.e_none);

        if (AddBlankPages)
        {
            // The iterator starts on the last page. Its media box sizes the blank page, and
            // advancing past it makes PageInsert add the blank page at the end.
            using var pageIterator = _newPDFDoc.GetPageIterator(_newPDFDoc.GetPageCount());
            var page = pageIterator.Current();
            var newPage = _newPDFDoc.PageCreate(page.GetMediaBox());
            pageIterator.Next();
            _newPDFDoc.PageInsert(pageIterator, newPage);
        }

        return Task.FromResult(ConversionState.Processed);
    }

    protected override void BatchProcessed(int processed, int failed, int duration, object state)
    {
        // Each file adds a trailing blank page, so the last one is removed to avoid a blank final
        // page. When every file failed there is no page to remove.
        if (AddBlankPages && _newPDFDoc.GetPageCount() > 0)
        {
            using var pageIterator = _newPDFDoc.GetPageIterator(_newPDFDoc.GetPageCount());
            _newPDFDoc.PageRemove(pageIterator);
        }

        try
        {
            // The merged file is saved only when more files succeeded than failed. For example, 3
            // processed and 1 failed saves the file, while 1 and 1 does not.
            if (processed > failed)
            {
                _newPDFDoc.Save(_filePath, SDFDoc.SaveOptions.e_compatibility);

                var document = new ConvertedPdf
                {
                    SourceFilePath = _filePath,
                    ConversionMode = PdfConversionToMode.Pdf,
                    ConversionTrigger = "side-panel",
                    ConvertedFileSize = _filePath.GetFileSizeInBytes(),
                    ConvertedFileSizeText = _filePath.GetFileSize(),
                    PdfPageCount = _newPDFDoc.GetPageCount(),
                    ConvertedFilePath = _filePath,
                    ConvertedFileName = Path.GetFileName(_filePath),
                    ConversionState = ConversionState.Processed,
                };

                // The list is replaced with one entry for the merged output, so it no longer lists
                // the source files.
                ConvertedDocumentList.Clear();
                ConvertedDocumentList.Add(document);
            }
        }
        catch (Exception)
        {
            // A failed save or size lookup is counted as an extra failure, so the tracked event
            // reports failures.
            failed++;
        }
        finally
        {
            // Disposing and clearing the document lets PrepareMultipleFiles open a new save dialog
            // for the next merge.
            _newPDFDoc.Dispose();
            _newPDFDoc = null;
        }

        // Blank pages are tracked as 1 or 0, and the last flag is true when any file or the save
        // failed.
        TrackEventAsyncCommand.Execute(Event.Tool.BatchMerged("side-panel", processed, duration,
            Convert.ToInt32(_addBlankPages), failed > 0));
    }

    protected override bool PrepareMultipleFiles()
    {
        // A merge document already exists, so no dialog is shown and false is returned.
        if (_newPDFDoc != null)
        {
            return false;
        }

        var saveFileDialog = new SaveFileDialog
        {
            CheckPathExists = true,
            DefaultExt = ".pdf",
            Filter = "PDF File (*.pdf)|*.pdf",
        };

        // ShowDialog returns a nullable bool, so a cancelled or closed dialog returns false and
        // leaves _newPDFDoc null.
        if (saveFileDialog.ShowDialog() != true)
        {
            return false;
        }

        _filePath = saveFileDialog.FileName;
        _newPDFDoc = new PDFDoc();

        return true;
    }
}
