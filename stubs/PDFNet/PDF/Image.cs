// Stands in for pdftron.PDF.Image: a picture to place on a page (PDFsharp XImage), or one read
// from a page (PdfPig) to export. Picture formats that PDFsharp does not read are turned into PNG
// with SkiaSharp first.
using pdftron.SDF;
using PdfSharp.Drawing;
using SkiaSharp;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Tokens;

namespace pdftron.PDF;

public class Image
{
    private readonly IPdfImage _pdfImage;

    private Image(XImage image)
    {
        XImage = image;
    }

    public Image(Obj imageObject)
    {
        _pdfImage = imageObject.PdfImage;
    }

    internal XImage XImage { get; }

    public static Image Create(PDFDoc doc, string filename)
    {
        var bytes = File.ReadAllBytes(filename);
        try
        {
            return new Image(XImage.FromStream(new MemoryStream(bytes)));
        }
        catch (Exception)
        {
            using var bitmap = SKBitmap.Decode(bytes) ?? throw new InvalidOperationException($"Unsupported image: {filename}");
            using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return new Image(XImage.FromStream(new MemoryStream(png.ToArray())));
        }
    }

    public int GetImageWidth() => XImage?.PixelWidth ?? _pdfImage.WidthInSamples;

    public int GetImageHeight() => XImage?.PixelHeight ?? _pdfImage.HeightInSamples;

    /// <summary>
    /// Writes the image as PNG.
    /// </summary>
    public void ExportAsPng(string filename)
    {
        File.WriteAllBytes(filename, PngBytes());
    }

    /// <summary>
    /// Writes the image in the format it is stored in: JPEG where the page holds a JPEG, PNG
    /// otherwise. The extension is added to filename; the written path is returned.
    /// </summary>
    public string Export(string filename)
    {
        if (IsJpeg())
        {
            var jpegPath = filename + ".jpg";
            File.WriteAllBytes(jpegPath, _pdfImage.RawBytes.ToArray());
            return jpegPath;
        }
        var pngPath = filename + ".png";
        ExportAsPng(pngPath);
        return pngPath;
    }

    private bool IsJpeg()
    {
        if (_pdfImage == null || !_pdfImage.ImageDictionary.TryGet(NameToken.Filter, out var filter))
            return false;
        return filter is NameToken name && name.Data == "DCTDecode"
               || filter is ArrayToken array && array.Data.Count == 1 && array.Data[0] is NameToken only && only.Data == "DCTDecode";
    }

    private byte[] PngBytes()
    {
        if (_pdfImage.TryGetPng(out var png))
            return png;
        using var bitmap = SKBitmap.Decode(_pdfImage.RawBytes.ToArray())
                           ?? throw new InvalidOperationException("The image cannot be decoded.");
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
