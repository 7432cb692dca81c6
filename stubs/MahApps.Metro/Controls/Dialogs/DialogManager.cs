// Stands in for MahApps.Metro.Controls.Dialogs.DialogManager (package not served here). The
// project only imports this namespace; no dialog is shown through it.
namespace MahApps.Metro.Controls.Dialogs;

public static class DialogManager
{
}
