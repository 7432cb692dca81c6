using MahApps.Metro.SimpleChildWindow;

namespace Obvabex.Application.Views.Windows;

/// <summary>
/// Feedback form; bound to the locator's HelpViewModel.
/// </summary>
public partial class SendFeedbackWindowView : ChildWindow
{
    public SendFeedbackWindowView()
    {
        InitializeComponent();
    }
}
