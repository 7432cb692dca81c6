/*
 * Writes small images with SkiaSharp, converts them with ImageToPdfConverter, and checks the PDFs
 * with PdfPig, each page holding exactly one image. A path with no file behind it is skipped. In
 * combined mode all images go into one file at the save path. In per-image mode each image gets
 * its own PDF named after it, with " (2)" added when a name repeats.
 */
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Interfaces;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;

namespace Obvabex.Tests.Services;

public class ImageToPdfConverterTests : IDisposable {
    private readonly string _folder = Directory.CreateTempSubdirectory("imagetopdf").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The list holds two 40×20 red images, red.png and blue.jpg, and then a third path,
    /// missing.png, for a file that is never written.
    /// </summary>
    private List<string> MakeImages() {
        var paths = new List<string>();
        foreach (var (name, format) in new[] { ("red.png", SKEncodedImageFormat.Png), ("blue.jpg", SKEncodedImageFormat.Jpeg) }) {
            using var bitmap = new SKBitmap(40, 20);
            bitmap.Erase(SKColors.Red);
            var path = Path.Combine(_folder, name);
            using (var data = bitmap.Encode(format, 90))
                File.WriteAllBytes(path, data.ToArray());
            paths.Add(path);
        }
        paths.Add(Path.Combine(_folder, "missing.png"));
        return paths;
    }

    /// <summary>
    /// The number of pages, each of which must hold one placed image.
    /// </summary>
    private static int CountImagePages(string path) {
        using var pdf = PdfDocument.Open(path);
        Assert.All(pdf.GetPages(), page => Assert.Single(page.GetImages()));
        return pdf.NumberOfPages;
    }

    [Fact]
    public async Task Images_BecomeOnePdf_MissingInputSkipped() {
        var savePath = Path.Combine(_folder, "all.pdf");
        // With the third argument false, the converter writes a single PDF at savePath and returns
        // that path alone.
        var options = new ImageConvertOptions(PageSize.A4, PageOrientation.Portrait, false, MarginSize.SmallMargin);

        // Of the three inputs, missing.png is skipped, so the PDF has 2 pages.
        var saved = await new ImageToPdfConverter().ConvertFromImage(MakeImages(), savePath, options);

        Assert.Equal(new[] { savePath }, saved);
        Assert.Equal(2, CountImagePages(savePath));
    }

    [Fact]
    public async Task EachImage_BecomesItsOwnPdf_EvenWhenNamesRepeat() {
        var images = MakeImages();
        // red.jpg is a copy of blue.jpg, so two inputs share the base name "red". In order
        // red.png, blue.jpg, missing.png, red.jpg, they yield red.pdf, blue.pdf and red (2).pdf,
        // and out.pdf is not written.
        images.Add(Path.Combine(_folder, "red.jpg"));
        File.Copy(images[1], images[3]);
        var options = new ImageConvertOptions(PageSize.Letter, PageOrientation.Landscape, true, MarginSize.NoMargin);

        var saved = await new ImageToPdfConverter().ConvertFromImage(images, Path.Combine(_folder, "out.pdf"), options);

        Assert.Equal(new[] { "red.pdf", "blue.pdf", "red (2).pdf" }.Select(name => Path.Combine(_folder, name)), saved);
        Assert.All(saved, path => Assert.Equal(1, CountImagePages(path)));
    }
}
