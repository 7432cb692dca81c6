// Stands in for pdftron.PDF.Element: here a picture placed on a page (ElementBuilder.CreateImage)
// or one found on a page (ElementReader.Next).
using pdftron.SDF;

namespace pdftron.PDF;

public class Element
{
    public enum Type
    {
        e_image = 6
    }

    internal Element(Image image, double x, double y, double width, double height)
    {
        Image = image;
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    internal Element(Obj imageObject)
    {
        ImageObject = imageObject;
    }

    internal Image Image { get; }
    internal Obj ImageObject { get; }
    internal double X { get; }
    internal double Y { get; }
    internal double Width { get; }
    internal double Height { get; }

    public new Type GetType() => Type.e_image;

    public Obj GetXObject() => ImageObject;
}
