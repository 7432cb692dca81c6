/*
 * Highlighter settings: Free or Text mode, stroke thickness rising from None 0 to Max 6, and
 * selectable stroke colors from None 0 to Magenta 7.
 */
namespace Obvabex.Application.Modules.LightEditing
{
    public enum HighlighterType
    {
        Free, Text
    }

    public enum HighlighterStrokeThicknessType
    {
        None = 0,
        Min = 1,
        ExtraFine = 2,
        Fine = 3,
        Medium = 4,
        Bold = 5,
        Max = 6
    };
    
    public enum HighlighterSelectableStrokeColorType
    {
        None = 0,
        Red = 1,
        Yellow = 2,
        Green = 3,
        Blue = 4,
        Purple = 5,
        Fuchsia = 6,
        Magenta = 7
    };
}
