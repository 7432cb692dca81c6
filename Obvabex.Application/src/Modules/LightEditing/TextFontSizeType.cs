namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// The font sizes offered for text; TextService maps each to points. None is 0.
    /// </summary>
    public enum TextFontSizeType
    {
        None = 0,
        Min = 1,
        First = 2,
        Second = 3,
        Third = 4,
        Fourth = 5,
        Fifth = 6,
        Sixth = 7,
        Seventh = 8,
        Max = 9
    };
}
