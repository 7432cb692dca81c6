// Part of the pdftron PDFNet stand-in: serves fonts to PDFsharp. A font file given to
// Font.CreateTrueTypeFont is served under its own name; every other face is Segoe WP, which the
// PDFsharp package ships (PdfSharp.WPFonts), so text can be drawn without system fonts.
using System.Collections.Concurrent;
using PdfSharp.Fonts;
using PdfSharp.WPFonts;

namespace pdftron;

internal sealed class FontResolver : IFontResolver
{
    internal const string DefaultFace = "SegoeWP";

    internal static readonly FontResolver Instance = new();

    private readonly ConcurrentDictionary<string, byte[]> _files = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Registers a font file and returns the family name to use for it.
    /// </summary>
    internal string Register(string path)
    {
        var family = "PDFNet-" + Path.GetFileNameWithoutExtension(path);
        _files.TryAdd(family, File.ReadAllBytes(path));
        return family;
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
    {
        if (_files.ContainsKey(familyName))
            return new FontResolverInfo(familyName);
        return new FontResolverInfo(bold ? DefaultFace + "Bold" : DefaultFace);
    }

    public byte[] GetFont(string faceName)
    {
        if (_files.TryGetValue(faceName, out var data))
            return data;
        return faceName == DefaultFace + "Bold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
    }
}
