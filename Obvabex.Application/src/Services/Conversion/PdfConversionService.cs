/*
 * Converts or compresses a PDF according to its ConversionMode by delegating to the injected
 * converter, passing no options to the shared Convert pipeline. The strategy returns a single
 * output path, and ValidateResult turns a missing path or a no-tables marker into a failed result.
 */
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Translations;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Services.Conversion
{
    public class PdfConversionService : DocumentConversionService<ConvertedPdf>, IPdfConversionService
    {
        private readonly IPdfConverter _pdfConverter;

        public PdfConversionService(IPdfConverter converter)
        {
            _pdfConverter = converter;
        }

        public Task<ConversionResult> ConvertPdf(ConvertedPdf convertedPdf, CancellationToken cancellationToken)
        {
            // Options are null because no mode in the strategy reads any.
            return Convert(convertedPdf, null, cancellationToken);
        }

        protected override async Task<ConvertedFileInfo> ConversionStrategy(ConvertedPdf convertedPdf, CancellationToken cancellationToken = default)
        {
            var convertedFileInfo = new ConvertedFileInfo();

            // A mode not listed falls through and returns empty file info, which ValidateResult
            // reports as failed.
            switch (convertedPdf.ConversionMode)
            {
                // Pdf mode does no work: the source path becomes the output, so name and size are
                // read from the source file.
                case PdfConversionToMode.Pdf:
                    convertedFileInfo.FilePath = convertedPdf.SourceFilePath;
                    return convertedFileInfo;
                case PdfConversionToMode.Docx:
                    convertedFileInfo.FilePath = await _pdfConverter.ConvertToDoc(convertedPdf.SourceFilePath, convertedPdf.ConvertedFilePath);
                    break;
                case PdfConversionToMode.Pptx:
                    convertedFileInfo.FilePath = await _pdfConverter.ConvertToPpt(convertedPdf.SourceFilePath, convertedPdf.ConvertedFilePath);
                    break;
                case PdfConversionToMode.Xlsx:
                    convertedFileInfo.FilePath = await _pdfConverter.ConvertToExcel(convertedPdf.SourceFilePath, convertedPdf.ConvertedFilePath);
                    break;
                // Both compression modes share CompressPdf and differ only in the CompressionMode
                // passed.
                case PdfConversionToMode.Basic:
                    convertedFileInfo.FilePath = await _pdfConverter.CompressPdf(convertedPdf.SourceFilePath, convertedPdf.ConvertedFilePath, CompressionMode.Basic, convertedPdf.OutputType);
                    break;
                case PdfConversionToMode.Strong:
                    convertedFileInfo.FilePath = await _pdfConverter.CompressPdf(convertedPdf.SourceFilePath, convertedPdf.ConvertedFilePath, CompressionMode.Strong, convertedPdf.OutputType);
                    break;
            }

            return convertedFileInfo;
        }

        protected override void ValidateResult(ConversionResult result, ConvertedFileInfo convertedFileInfo)
        {
            // Neither path set means nothing was produced, so the generic failure message is used.
            if (convertedFileInfo.FilePath == null && convertedFileInfo.FilePaths == null)
            {
                result.IsFailed = true;
                result.ExceptionMessage = Resource.Exception_DefaultMessage;
                return;
            }

            result.IsFailed = false;
            // Set before the marker check, so a no-tables result still carries the marker as its
            // ConvertedFilePath.
            result.ConvertedDocument.ConvertedFilePath = convertedFileInfo.FilePath;
            // For Xlsx, a returned path equal to this literal is treated as no tables found and
            // reported with its own message.
            if ((result.ConvertedDocument as ConvertedPdf)!.ConversionMode == PdfConversionToMode.Xlsx &&
                convertedFileInfo.FilePath == "NoTablesToExtract")
            {
                result.IsFailed = true;
                result.ExceptionMessage = Resource.NoTablesExcel;
            }
        }
    }
}
