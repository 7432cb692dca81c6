/*
 * Builds PDFs from image files using the pdftron library, either as one document with a page per
 * image or as one document per image. Each image gets its own page, sized from the options, with
 * the image scaled to fit inside the margins and centred. Missing input files are skipped rather
 * than treated as errors. The work runs on a thread pool task, and any exception is rethrown
 * wrapped in a UserMessageException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using pdftron.PDF;
using pdftron.SDF;
using ObvaBex.Desktop.Extensions.Exceptions;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Translations;

namespace Obvabex.Desktop.Services
{
    public class ImageToPdfConverter : IImageToPdfConverter
    {
        /// <summary>
        /// Returns the paths of the PDFs actually written, which may be empty if no input file
        /// exists.
        /// </summary>
        public Task<List<string>> ConvertFromImage(List<string> filePaths, string savePath, ImageConvertOptions options)
        {
            return Task.Run(() =>
            {
                try
                {
                    // One element builder and one writer serve every page of the call and are
                    // disposed when it ends.
                    using (var bld = new ElementBuilder())
                    using (var writer = new ElementWriter())
                    {
                        return options.EachImageAsSeparatePdf
                            ? ConvertToMultiplePdfFiles(filePaths, savePath, options, bld, writer)
                            : ConvertToSinglePdfFile(filePaths, savePath, options, bld, writer);
                    }
                }
                catch (Exception e)
                {
                    throw new UserMessageException(
                        Resource.Exception_DefaultMessage,
                        $"Failed to convert image to pdf with EachImageAsSeparatePdf: {options.EachImageAsSeparatePdf}",
                        e);
                }
            });
        }

        /// <summary>
        /// Writes to savePath only if at least one listed file exists: with three paths all
        /// missing, invalidFiles reaches 3, nothing is saved and the list is empty.
        /// </summary>
        private List<string> ConvertToSinglePdfFile(List<string> filePaths, string savePath, ImageConvertOptions options, ElementBuilder bld, 
            ElementWriter writer)
        {
            using (var doc = new PDFDoc())
            {
                var savedFiles = new List<string>(1);
                var invalidFiles = 0;

                foreach (var filePath in filePaths)
                {
                    if (!File.Exists(filePath))
                    {
                        invalidFiles++;
                        continue;
                    }

                    CreatePage(filePath, options, doc, bld, writer);
                }

                if (invalidFiles < filePaths.Count)
                {
                    doc.Save(savePath, SDFDoc.SaveOptions.e_compatibility);
                    savedFiles.Add(savePath);
                }

                return savedFiles;
            }
        }
        
        /// <summary>
        /// Only the folder of savePath is used; its file name is ignored. Missing images produce no
        /// file and no entry.
        /// </summary>
        private List<string> ConvertToMultiplePdfFiles(List<string> filePaths, string savePath, ImageConvertOptions options, ElementBuilder bld,
            ElementWriter writer)
        {
            var savedFiles = new List<string>(filePaths.Count);

            foreach (var filePath in filePaths)
            {
                using (var doc = new PDFDoc())
                {
                    if (!File.Exists(filePath))
                    {
                        continue;
                    }

                    CreatePage(filePath, options, doc, bld, writer);
                    // Each document is saved in savePath's folder under its image's name.
                    var pdfPath = Path.Combine(Path.GetDirectoryName(savePath) ?? string.Empty, Path.GetFileNameWithoutExtension(filePath) + ".pdf");
                    // Images that share a name, e.g. scan.png and scan.jpg, are numbered from the
                    // second on: scan (2).pdf.
                    for (var n = 2; savedFiles.Contains(pdfPath, StringComparer.OrdinalIgnoreCase); n++)
                        pdfPath = Path.Combine(Path.GetDirectoryName(savePath) ?? string.Empty, $"{Path.GetFileNameWithoutExtension(filePath)} ({n}).pdf");
                    doc.Save(pdfPath, SDFDoc.SaveOptions.e_compatibility);
                    savedFiles.Add(pdfPath);
                }
            }

            return savedFiles;
        }

        /// <summary>
        /// Adds one page holding the image, scaled to the area inside the margins and centred. For
        /// example, A4 portrait is 595x842; a margin of 36 leaves 523x770. A 1000x500 image gets
        /// factor 0.523 and becomes 523x262, placed at x 36 and y 290.
        /// </summary>
        private void CreatePage(string filePath, ImageConvertOptions options, PDFDoc doc, ElementBuilder bld, ElementWriter writer)
        {
            var size = GetPageSize(options);

            var page = doc.PageCreate(new Rect(0, 0, size.Width, size.Height));

            writer.Begin(page);

            var image = pdftron.PDF.Image.Create(doc, filePath);
            // The margin is truncated to a whole number of points before use.
            double margin = (int)options.Margin;
            var pageWidth = page.GetPageWidth() - margin * 2;
            var pageHeight = page.GetPageHeight() - margin * 2;
            var resizeImage = ResizeKeepAspect(image.GetImageWidth(), image.GetImageHeight(), pageWidth, pageHeight);
            var x = pageWidth / 2 - resizeImage.Width / 2d + margin;
            var y = pageHeight / 2 - resizeImage.Height / 2d + margin;

            var element = bld.CreateImage(image, x, y, resizeImage.Width, resizeImage.Height);

            writer.WritePlacedElement(element);
            writer.End();

            doc.PagePushBack(page);
        }

        /// <summary>
        /// Sizes are in PDF points. Any page size other than A4 gets Letter dimensions, and
        /// landscape swaps width and height.
        /// </summary>
        private Size GetPageSize(ImageConvertOptions options)
        {
            switch (options.PageSize)
            {
                case PageSize.A4:
                    return  options.PageOrientation == PageOrientation.Landscape
                        ? new Size(842, 595)
                        : new Size(595, 842);
                case PageSize.Letter:
                    return  options.PageOrientation == PageOrientation.Landscape
                        ? new Size(792, 612)
                        : new Size(612, 792);
                default:
                    return  options.PageOrientation == PageOrientation.Landscape
                        ? new Size(792, 612)
                        : new Size(612, 792);
            }
        }

        /// <summary>
        /// Uses the smaller of the two scale ratios, so the image fits both limits, and small
        /// images are enlarged. Results are rounded to whole units.
        /// </summary>
        private Size ResizeKeepAspect(double srcWidth, double srcHeight, double maxWidth, double maxHeight)
        {
            var factor = Math.Min(maxWidth / srcWidth, maxHeight / srcHeight);
            
            return new Size((int)Math.Round(srcWidth * factor), (int)Math.Round(srcHeight * factor));
        }
    }
}
