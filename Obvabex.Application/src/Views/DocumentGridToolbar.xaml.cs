using System.Windows;
using System.Windows.Controls;

namespace Obvabex.Application.Views;

/// <summary>
/// Represents a control that provides the grid toolbar for a document.
/// </summary>
public partial class DocumentGridToolbar : UserControl
{
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the DocumentGridToolbar class.
    /// </summary>
    public DocumentGridToolbar() => InitializeComponent();
    
    #endregion
    
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // With under 100 px to spare, the content goes to the left edge with no margin.
        if (e.NewSize.Width < LayoutRoot.ActualWidth + 100.0)
        {
            LayoutRoot.Margin = new Thickness();
            LayoutRoot.HorizontalAlignment = HorizontalAlignment.Left;
        }
        else
        {
            // The 100 px right margin moves the centred content off true centre.
            LayoutRoot.Margin = new Thickness(0, 0, 100.0, 0);
            LayoutRoot.HorizontalAlignment = HorizontalAlignment.Center;
        }
    }
}
