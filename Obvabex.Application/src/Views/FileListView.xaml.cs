using System.Windows.Controls;

using Obvabex.Application.ViewModels;
using DataGrid = System.Windows.Controls.DataGrid;
using UserControl = System.Windows.Controls.UserControl;

namespace Obvabex.Application.Views;

/// <summary>
/// Interaction logic for FileListView.xaml
/// </summary>
public partial class FileListView : UserControl
{
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the FileListView class.
    /// </summary>
    public FileListView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handles the ScrollChanged event of the ScrollViewer control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ScrollViewer_OnScrollChanged(Object sender, ScrollChangedEventArgs e)
    {
        // Scrollbar switches to Auto on any upward move or a downward move over 1 px.
        if (e.VerticalChange > 1.0 || e.VerticalChange < 0.0)
        {
            RecentFilesGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }

    #endregion
}
