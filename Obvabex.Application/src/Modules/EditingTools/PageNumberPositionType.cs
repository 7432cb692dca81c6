namespace Obvabex.Application.Modules.EditingTools
{
    /// <summary>
    /// The order is the saved setting's value (SelectedNumberPagePosition), so keep it.
    /// </summary>
    public enum PageNumberPositionType
    {
        TopLeft,
        TopCenter,
        TopRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }
}
