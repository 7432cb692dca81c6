// Stands in for pdftron.SDF.StdSecurityHandler: the standard password security of a PDF.
using System.Text;

namespace pdftron.SDF;

public class StdSecurityHandler : SecurityHandler
{
    public StdSecurityHandler()
    {
    }

    /// <summary>
    /// The password arrives as UTF-8 bytes.
    /// </summary>
    public void ChangeUserPassword(byte[] password)
    {
        UserPassword = Encoding.UTF8.GetString(password);
    }
}
