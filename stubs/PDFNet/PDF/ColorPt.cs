// Stands in for pdftron.PDF.ColorPt: a colour as up to four components from 0 to 1 (RGB uses the
// first three).
namespace pdftron.PDF;

public class ColorPt
{
    public ColorPt(double x, double y, double z, double w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }

    internal double X { get; }
    internal double Y { get; }
    internal double Z { get; }
    internal double W { get; }
}
