using System.Windows.Controls;
using Obvabex.Application.Models;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application.Views;

/// <summary>
/// The page thumbnails beside the document; choosing one jumps to its page.
/// </summary>
public partial class ThumbnailSidebarView : UserControl
{
    public ThumbnailSidebarView()
    {
        InitializeComponent();
    }

    private void ThumbnailsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is DocumentViewModel documentViewModel && e.AddedItems.Count > 0 && e.AddedItems[0] is ThumbnailItem thumbnail)
        {
            documentViewModel.Thumbnails.JumpToSelectedThumb(thumbnail);
        }
    }
}
