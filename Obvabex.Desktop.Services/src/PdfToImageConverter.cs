using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using pdftron.PDF;
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Desktop.Services
{
    /// <summary>
    /// Writes a PDF's pages, or the pictures placed on them, as image files into the folder
    /// savePath, named after the PDF with the page number (and the picture's number on the page).
    /// </summary>
    public class PdfToImageConverter : IPdfToImageConverter
    {
        private const double PageDpi = 150;

        /// <summary>
        /// One image per page, in the chosen format.
        /// </summary>
        public Task<List<string>> ExtractPages(string filePath, string savePath, ImageFormat format)
        {
            return Task.Run(() =>
            {
                var savedFiles = new List<string>();
                Directory.CreateDirectory(savePath);

                using (var doc = new PDFDoc(filePath))
                using (var draw = new PDFDraw(PageDpi))
                {
                    var extension = format == ImageFormat.Png ? ".png" : ".jpg";
                    for (var itr = doc.GetPageIterator(); itr.HasNext(); itr.Next())
                    {
                        var path = Path.Combine(savePath, $"{Path.GetFileNameWithoutExtension(filePath)}_{itr.GetPageNumber()}{extension}");
                        draw.Export(itr.Current(), path, format == ImageFormat.Png ? "PNG" : "JPEG");
                        savedFiles.Add(path);
                    }
                }

                return savedFiles;
            });
        }

        /// <summary>
        /// Every picture placed on the pages. PNG writes each as PNG; JPEG keeps the pictures that
        /// the PDF stores as JPEG in that format and writes the others as PNG, so no picture loses
        /// quality twice. An empty list means the PDF holds no pictures.
        /// </summary>
        public Task<List<string>> ExtractImages(string filePath, string savePath, ImageFormat format)
        {
            return Task.Run(() =>
            {
                var savedFiles = new List<string>();
                Directory.CreateDirectory(savePath);

                using (var doc = new PDFDoc(filePath))
                using (var reader = new ElementReader())
                {
                    for (var itr = doc.GetPageIterator(); itr.HasNext(); itr.Next())
                    {
                        reader.Begin(itr.Current());
                        var imageNumber = 0;
                        Element element;
                        while ((element = reader.Next()) != null)
                        {
                            if (element.GetType() != Element.Type.e_image)
                            {
                                continue;
                            }

                            var image = new pdftron.PDF.Image(element.GetXObject());
                            var path = Path.Combine(savePath, $"{Path.GetFileNameWithoutExtension(filePath)}_{itr.GetPageNumber()}_{++imageNumber}");
                            if (format == ImageFormat.Png)
                            {
                                image.ExportAsPng(path + ".png");
                                savedFiles.Add(path + ".png");
                            }
                            else
                            {
                                savedFiles.Add(image.Export(path));
                            }
                        }
                        reader.End();
                    }
                }

                return savedFiles;
            });
        }
    }
}
