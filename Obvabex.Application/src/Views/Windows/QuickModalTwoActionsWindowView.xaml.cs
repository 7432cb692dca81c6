using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.Models;

namespace Obvabex.Application.Views.Windows;

/// <summary>
/// Generic two-button modal showing a ModalInfo; it closes with ClosingButton for the primary
/// button and SecondaryButton for the secondary one.
/// </summary>
public partial class QuickModalTwoActionsWindowView : ChildWindow
{
    public QuickModalTwoActionsWindowView(ModalInfo info)
    {
        InitializeComponent();

        DataContext = info;
    }

    private void PrimaryButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close(CloseReason.ClosingButton);
    }

    private void SecondaryButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close(CloseReason.SecondaryButton);
    }
}
