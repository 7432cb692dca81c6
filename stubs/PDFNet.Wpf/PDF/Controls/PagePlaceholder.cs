// Stands in for the page surface that the pdftron WPF viewer draws (pdftron.PDF.Controls): a sheet
// of the page's size at the current zoom, blank until the page's picture is shown on it.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace pdftron.PDF.Controls;

/// <summary>
/// A sheet standing for one page in <see cref="PDFViewWPF"/>'s canvas.
/// </summary>
public class PagePlaceholder : Border
{
    public PagePlaceholder(int pageNumber)
    {
        PageNumber = pageNumber;
        Background = Brushes.White;
        BorderBrush = Brushes.DarkGray;
        BorderThickness = new Thickness(1);
        IsHitTestVisible = false;
    }

    public int PageNumber { get; }

    public bool IsRendering { get; set; }

    public ImageSource Picture { get; private set; }

    /// <summary>
    /// Shows the page's picture (PNG bytes), stretched to the sheet.
    /// </summary>
    public void Show(byte[] png)
    {
        var picture = new BitmapImage();
        picture.BeginInit();
        picture.CacheOption = BitmapCacheOption.OnLoad;
        picture.StreamSource = new MemoryStream(png);
        picture.EndInit();
        picture.Freeze();
        Picture = picture;
        IsRendering = false;
        Child = new System.Windows.Controls.Image { Source = picture, Stretch = Stretch.Fill };
    }
}
