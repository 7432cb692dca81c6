/*
 * Pencil stroke thickness steps from None 0 to Max 6, and selectable colors from None 0 to White
 * 7, all numbered explicitly.
 */
namespace Obvabex.Application.Modules.LightEditing
{
    public enum PencilStrokeThicknessType
    {
        None = 0,
        Min = 1,
        ExtraFine = 2,
        Fine = 3,
        Medium = 4,
        Bold = 5,
        Max = 6
    };

    public enum PencilSelectableStrokeColorType
    {
        None = 0,
        Red = 1,
        Yellow = 2,
        Green = 3,
        Blue = 4,
        Black = 5,
        Gray = 6,
        White = 7
    };
}
