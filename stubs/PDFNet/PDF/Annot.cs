// Stands in for pdftron.PDF.Annot: an annotation on a page, as the viewer's tools make and edit it.
namespace pdftron.PDF;

public class Annot
{
    public enum Type
    {
        e_FreeText = 2,
        e_Line = 3,
        e_Square = 4,
        e_Circle = 5,
        e_Highlight = 8,
        e_Stamp = 12,
        e_Ink = 14
    }

    private readonly Page _page;
    private readonly Type _type;

    public Annot(Page page, Type type)
    {
        _page = page;
        _type = type;
    }

    public new Type GetType() => _type;

    public Page GetPage() => _page;

    /// <summary>
    /// The annotation's look has changed: the document counts as modified.
    /// </summary>
    public void RefreshAppearance()
    {
        _page.Doc.Changed();
    }
}
