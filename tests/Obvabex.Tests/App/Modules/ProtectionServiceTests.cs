/*
 * Exercises ProtectionService on files. Protect encrypts a PDF with a UTF-8 password, and
 * Unprotect writes a decrypted copy. Each output is reopened with PDFNet and checked with
 * InitStdSecurityHandler. ToolFiles, shared with the other tool tests, builds the inputs: MakePdf
 * writes one page per text with that text stamped on it, and MakePng writes a small single-color
 * PNG with SkiaSharp.
 */
using System.Text;
using Obvabex.Application.Modules.EditingTools;
using pdftron.PDF;
using pdftron.SDF;
using Xunit;

namespace Obvabex.Tests.App.Modules;

/// <summary>
/// ProtectionService as the protect and unprotect panels call it on a file (not in-app), on a
/// two-page PDF that the test writes.
/// </summary>
public class ProtectionServiceTests : IDisposable {
    private readonly string _dir = Directory.CreateTempSubdirectory("protection").FullName;
    /// <summary>
    /// Built with null dependencies; the tests call only the file-to-file Protect and Unprotect
    /// methods.
    /// </summary>
    private readonly ProtectionService _service = new(null, null, null);

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Protect_ThenUnprotect_NeedsThePasswordThenOpensWithout() {
        var source = ToolFiles.MakePdf(_dir, "in.pdf", "One", "Two");
        var locked = Path.Combine(_dir, "in_protected.pdf");
        var unlocked = Path.Combine(_dir, "in_unlocked.pdf");

        Assert.True(_service.Protect(source, locked, Encoding.UTF8.GetBytes("secret1")));
        using (var doc = new PDFDoc(locked)) {
            // An empty password must fail on the locked file, showing it really is encrypted.
            Assert.False(doc.InitStdSecurityHandler(string.Empty));
        }
        using (var doc = new PDFDoc(locked)) {
            // The correct password opens a freshly loaded copy and both pages are still there.
            Assert.True(doc.InitStdSecurityHandler("secret1"));
            Assert.Equal(2, doc.GetPageCount());
        }

        // Unprotect takes the same password bytes; its output must then open with an empty
        // password and keep both pages.
        Assert.True(_service.Unprotect(locked, unlocked, Encoding.UTF8.GetBytes("secret1")));
        using (var doc = new PDFDoc(unlocked)) {
            Assert.True(doc.InitStdSecurityHandler(string.Empty));
            Assert.Equal(2, doc.GetPageCount());
        }
    }

    [Fact]
    public void Unprotect_WithWrongPassword_IsRefused_AndWritesNothing() {
        var source = ToolFiles.MakePdf(_dir, "in.pdf", "One");
        var locked = Path.Combine(_dir, "in_protected.pdf");
        var unlocked = Path.Combine(_dir, "in_unlocked.pdf");
        Assert.True(_service.Protect(source, locked, Encoding.UTF8.GetBytes("secret1")));

        // A wrong password returns false rather than throwing, and no output file may be created.
        Assert.False(_service.Unprotect(locked, unlocked, Encoding.UTF8.GetBytes("wrong")));
        Assert.False(File.Exists(unlocked));
    }
}

/// <summary>
/// Small input files for the tool tests, written through the PDFNet stand-in.
/// </summary>
internal static class ToolFiles {
    /// <summary>
    /// Each text adds a 612 by 792 point page. PageSet is built from the current page count, so the
    /// stamp lands only on the page just added.
    /// </summary>
    public static string MakePdf(string dir, string name, params string[] pageTexts) {
        var path = Path.Combine(dir, name);
        using var doc = new PDFDoc();
        foreach (var text in pageTexts) {
            doc.PagePushBack(doc.PageCreate(new Rect(0, 0, 612, 792)));
            // Relative scale sizes the stamped text as a fraction of the page.
            var stamper = new Stamper(Stamper.SizeType.e_relative_scale, 0.025, 0.025);
            stamper.SetPosition(72, 72);
            stamper.StampText(doc, text, new PageSet(doc.GetPageCount()));
        }
        doc.Save(path, SDFDoc.SaveOptions.e_compatibility);
        return path;
    }

    public static string MakePng(string dir, string name) {
        var path = Path.Combine(dir, name);
        // A 40 by 30 bitmap filled with one color is enough to become one PDF page.
        using var bitmap = new SkiaSharp.SKBitmap(40, 30);
        bitmap.Erase(SkiaSharp.SKColors.CornflowerBlue);
        using var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
