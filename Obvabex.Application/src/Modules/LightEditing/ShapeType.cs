/*
 * Shape tool settings: shape kind, stroke thickness from None 0 to Max 6, and stroke and fill
 * colors. The two color enums share names and numbers from None 0 to Transparent 7, but they stay
 * separate types.
 */
namespace Obvabex.Application.Modules.LightEditing
{
    public enum ShapeType
    {
        Rectangle, Ellipse, Line, Arrow
    }

    public enum ShapeStrokeThicknessType
    {
        None = 0,
        Min = 1,
        ExtraFine = 2,
        Fine = 3,
        Medium = 4,
        Bold = 5,
        Max = 6
    };
    
    public enum ShapeSelectableStrokeColorType
    {
        None = 0,
        Red = 1,
        Yellow = 2,
        Green = 3,
        Blue = 4,
        Black = 5,
        White = 6,
        Transparent = 7
    };
    
    public enum ShapeSelectableFillColorType
    {
        None = 0,
        Red = 1,
        Yellow = 2,
        Green = 3,
        Blue = 4,
        Black = 5,
        White = 6,
        Transparent = 7
    };

}
