// Stands in for pdftron.PDF.ElementBuilder: makes the elements that ElementWriter puts on a page.
namespace pdftron.PDF;

public class ElementBuilder : IDisposable
{
    /// <summary>
    /// Places the image with its lower-left corner at (x, y) in PDF points, sized width × height.
    /// </summary>
    public Element CreateImage(Image image, double x, double y, double width, double height)
    {
        return new Element(image, x, y, width, height);
    }

    public void Dispose()
    {
    }
}
