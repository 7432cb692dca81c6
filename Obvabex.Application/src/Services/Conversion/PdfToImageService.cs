/*
 * Turns a PDF into image files through the injected converter, either rendering pages or
 * extracting embedded images, and reports the folder holding them. Results go through the shared
 * Convert pipeline, which sums the sizes of the returned files and counts them.
 */
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Translations;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Services.Conversion
{
    public class PdfToImageService : DocumentConversionService<ConvertedPdf, PdfToImageOptions>, IPdfToImageService
    {
        private readonly IPdfToImageConverter _pdfConverter;

        public PdfToImageService(IPdfToImageConverter converter)
        {
            _pdfConverter = converter;
        }

        public Task<ConversionResult> ConvertPdf(ConvertedPdf convertedPdf, CancellationToken cancellationToken)
        {
            // The two-argument overload renders pages as PNG.
            var options = new PdfToImageOptions
            {
                Format = ImageFormat.Png,
                ExportImages = false
            };
            return ConvertPdf(convertedPdf, options, cancellationToken);
        }

        public Task<ConversionResult> ConvertPdf(ConvertedPdf convertedPdf, PdfToImageOptions options, CancellationToken cancellationToken)
        {
            return Convert(convertedPdf, options, cancellationToken);
        }

        protected override async Task<ConvertedFileInfo> ConversionStrategy(ConvertedPdf convertedPdf, PdfToImageOptions options, CancellationToken cancellationToken = default)
        {
            var convertedFileInfo = new ConvertedFileInfo();

            // Only FilePaths is filled, never FilePath, so the base reports total size and file
            // count.
            convertedFileInfo.FilePaths = options.ExportImages
                ? await _pdfConverter.ExtractImages(convertedPdf.SourceFilePath, convertedPdf.ConvertedFilePath, options.Format)
                : await _pdfConverter.ExtractPages(convertedPdf.SourceFilePath, convertedPdf.ConvertedFilePath, options.Format);

            return convertedFileInfo;
        }

        protected override void ValidateResult(ConversionResult result, PdfToImageOptions options, ConvertedFileInfo convertedFileInfo)
        {
            // A null list means the converter produced nothing.
            if (convertedFileInfo.FilePath == null && convertedFileInfo.FilePaths == null)
            {
                result.IsFailed = true;
                result.ExceptionMessage = Resource.Exception_DefaultMessage;
            }
            else if (convertedFileInfo.FilePaths.Count > 0)
            {
                // With at least one file, the result points at the first file's directory; a first
                // path of out/p1.png gives out.
                result.IsFailed = false;
                var filePath = convertedFileInfo.FilePaths[0];
                result.ConvertedDocument.ConvertedFilePath = Path.GetDirectoryName(filePath);
            }
            else
            {
                // An empty list fails with a no-images message rather than the generic one.
                result.IsFailed = true;
                result.ExceptionMessage = Resource.PdfToImage_NoImagesFound;
            }
        }
    }
}
