/*
 * Text colors numbered None 0 to White 7, the same list as the pencil colors.
 */
namespace Obvabex.Application.Modules.LightEditing
{
    public enum TextSelectableForegroundColorType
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
