namespace Obvabex.Application.Resources.Controls;

/// <summary>
/// Interaction logic for LogoFull.xaml
/// </summary>
public partial class LogoFull
{
    /// <summary>
    /// The logo is drawn entirely in XAML paths at a fixed 345 by 100 size.
    /// </summary>
    public LogoFull() =>
        InitializeComponent();
}
