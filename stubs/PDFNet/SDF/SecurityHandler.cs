// Stands in for pdftron.SDF.SecurityHandler: the security settings PDFDoc.SetSecurityHandler takes.
namespace pdftron.SDF;

public class SecurityHandler
{
    /// <summary>
    /// The password needed to open the document; PDFDoc encrypts with it when it saves.
    /// </summary>
    internal string UserPassword { get; set; }
}
