// Stands in for pdftron.PDF.Optimizer: makes a document smaller. Every stream that is stored
// uncompressed gets Flate compression (PDFsharp); with image settings, JPEG pictures larger than
// the page needs at the given resolution are scaled down and all JPEG pictures are stored again at
// the given quality (SkiaSharp).
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using SkiaSharp;

namespace pdftron.PDF;

public static class Optimizer
{
    public class ImageSettings
    {
        internal double MaximumDpi { get; private set; } = double.MaxValue;
        internal double ResamplingDpi { get; private set; } = double.MaxValue;
        internal int Quality { get; private set; } = 10;

        /// <summary>
        /// Pictures above maximum dots per inch are scaled down to resampling dots per inch.
        /// </summary>
        public void SetImageDPI(double maximum, double resampling)
        {
            MaximumDpi = maximum;
            ResamplingDpi = resampling;
        }

        /// <summary>
        /// JPEG quality from 1 (smallest) to 10 (best).
        /// </summary>
        public void SetQuality(int quality)
        {
            Quality = Math.Clamp(quality, 1, 10);
        }
    }

    public class OptimizerSettings
    {
        internal ImageSettings ColorImageSettings { get; private set; }

        public void SetColorImageSettings(ImageSettings settings)
        {
            ColorImageSettings = settings;
        }
    }

    public static void Optimize(PDFDoc doc)
    {
        Optimize(doc, new OptimizerSettings());
    }

    public static void Optimize(PDFDoc doc, OptimizerSettings settings)
    {
        doc.Lock();
        try
        {
            var document = doc.Document();
            document.Options.CompressContentStreams = true;
            document.Options.NoCompression = false;
            document.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;

            if (settings.ColorImageSettings != null)
            {
                foreach (var page in document.Pages)
                    ResampleImages(page, settings.ColorImageSettings);
            }

            foreach (var obj in document.Internals.GetAllObjects())
            {
                if (obj is PdfDictionary { Stream: not null } dictionary && !dictionary.Stream.IsFiltered())
                    dictionary.Stream.Zip();
            }
            doc.Changed();
        }
        finally
        {
            doc.Unlock();
        }
    }

    private static void ResampleImages(PdfPage page, ImageSettings settings)
    {
        var xObjects = page.Resources.Elements.GetDictionary("/XObject");
        if (xObjects == null)
            return;
        foreach (var key in xObjects.Elements.Keys)
        {
            if (xObjects.Elements.GetReference(key)?.Value is not PdfDictionary image
                || image.Elements.GetName("/Subtype") != "/Image"
                || image.Elements.GetName("/Filter") != "/DCTDecode"
                || image.Elements.GetName("/ColorSpace") is not ("/DeviceRGB" or "/DeviceGray")
                || image.Stream == null)
                continue;

            using var bitmap = SKBitmap.Decode(image.Stream.Value);
            if (bitmap == null)
                continue;
            // The page's size in inches bounds the pixels a picture on it needs.
            var widthLimit = page.Width.Inch * settings.MaximumDpi;
            var heightLimit = page.Height.Inch * settings.MaximumDpi;
            var scale = bitmap.Width > widthLimit || bitmap.Height > heightLimit
                ? Math.Min(page.Width.Inch * settings.ResamplingDpi / bitmap.Width, page.Height.Inch * settings.ResamplingDpi / bitmap.Height)
                : 1;
            var width = Math.Max(1, (int)(bitmap.Width * scale));
            var height = Math.Max(1, (int)(bitmap.Height * scale));
            using var resized = scale < 1 ? bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear)) : null;
            using var data = (resized ?? bitmap).Encode(SKEncodedImageFormat.Jpeg, settings.Quality * 10);
            var bytes = data.ToArray();
            if (bytes.Length >= image.Stream.Length && scale >= 1)
                continue;
            image.Stream.Value = bytes;
            image.Elements.SetInteger("/Width", width);
            image.Elements.SetInteger("/Height", height);
            image.Elements.SetInteger("/Length", bytes.Length);
            image.Elements.Remove("/DecodeParms");
        }
    }
}
