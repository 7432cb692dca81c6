using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using pdftron.PDF;
using pdftron.SDF;
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Desktop.Services
{
    /// <summary>
    /// Compresses PDFs and exports them to Word, Excel and PowerPoint with PDFNet. Each call returns
    /// the written path, or null when the conversion failed (the error is logged).
    /// </summary>
    public class PdfConverter : IPdfConverter
    {
        private readonly ILogger<PdfConverter> _logger;

        public PdfConverter(ILogger<PdfConverter> logger)
        {
            _logger = logger;
        }

        public Task<string> ConvertToPpt(string filePath, string savePath)
        {
            return Export(filePath, Path.ChangeExtension(savePath, ".pptx"), OfficeConverter.ToPowerPoint);
        }

        public Task<string> ConvertToDoc(string filePath, string savePath)
        {
            return Export(filePath, Path.ChangeExtension(savePath, ".docx"), OfficeConverter.ToWord);
        }

        public Task<string> ConvertToExcel(string filePath, string savePath)
        {
            return Export(filePath, Path.ChangeExtension(savePath, ".xlsx"), OfficeConverter.ToExcel);
        }

        /// <summary>
        /// Basic compresses without loss; Strong also scales pictures down to 96 dpi where they hold
        /// more than 150 dpi and stores them again at half quality. Overwrite replaces filePath;
        /// the other output types write a copy at savePath, or next to the source with
        /// "_compressed" added when savePath is the source itself.
        /// </summary>
        public Task<string> CompressPdf(string filePath, string savePath, CompressionMode mode, OutputType outputType)
        {
            return Task.Run(() =>
            {
                try
                {
                    var outputPath = outputType == OutputType.Overwrite ? filePath : savePath;
                    if (outputType != OutputType.Overwrite && Path.GetFullPath(savePath) == Path.GetFullPath(filePath))
                    {
                        outputPath = Path.Combine(Path.GetDirectoryName(filePath) ?? string.Empty,
                            Path.GetFileNameWithoutExtension(filePath) + "_compressed" + Path.GetExtension(filePath));
                    }

                    using (var doc = new PDFDoc(filePath))
                    {
                        if (mode == CompressionMode.Strong)
                        {
                            var imageSettings = new Optimizer.ImageSettings();
                            imageSettings.SetImageDPI(150, 96);
                            imageSettings.SetQuality(5);
                            var settings = new Optimizer.OptimizerSettings();
                            settings.SetColorImageSettings(imageSettings);
                            Optimizer.Optimize(doc, settings);
                        }
                        else
                        {
                            Optimizer.Optimize(doc);
                        }

                        doc.Save(outputPath, SDFDoc.SaveOptions.e_compatibility);
                    }

                    return outputPath;
                }
                catch (Exception e)
                {
                    _logger?.LogError(e, $"Failed to compress pdf with mode {mode}");
                    return null;
                }
            });
        }

        private Task<string> Export(string filePath, string outputPath, Action<string, string> convert)
        {
            return Task.Run(() =>
            {
                try
                {
                    convert(filePath, outputPath);
                    return outputPath;
                }
                catch (Exception e)
                {
                    _logger?.LogError(e, $"Failed to convert pdf to {Path.GetExtension(outputPath)}");
                    return null;
                }
            });
        }
    }
}
