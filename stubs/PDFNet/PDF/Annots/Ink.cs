// Stands in for pdftron.PDF.Annots.Ink: a freehand (pencil) annotation.
namespace pdftron.PDF.Annots;

public class Ink : Annot
{
    public Ink(Page page) : base(page, Type.e_Ink)
    {
    }
}
