using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obvabex.Application.Views;

/// <summary>
/// Interaction logic for DocumentToolbar.xaml
/// </summary>
public partial class DocumentToolbar : UserControl
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the DocumentToolbar class.
    /// </summary>
    public DocumentToolbar()
    {
        // Loads the toolbar's XAML layout.
        InitializeComponent();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the search button control for the document toolbar.
    /// </summary>
    public ToggleButton SearchButton => SearchBtn;
    
    #endregion
}
