namespace Obvabex.Application;

/// <summary>
/// Lets the user pick a folder; Folder holds the choice after ShowDialog returned true.
/// </summary>
public class OpenFolderDialog
{
    public string Folder { get; private set; }

    public bool? ShowDialog()
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog();
        var result = dialog.ShowDialog();
        Folder = dialog.FolderName;
        return result;
    }
}
