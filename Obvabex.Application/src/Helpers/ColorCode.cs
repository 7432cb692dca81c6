namespace Obvabex.Application.Helpers;

/// <summary>
/// The colour codes of the light-editing tools, in Color.ToString() form ("#AARRGGBB").
/// </summary>
public static class ColorCode
{
    public const string None = "#00000000";
    public const string Transparent = "#00FFFFFF";
    public const string Red = "#FFFF0000";
    public const string Yellow = "#FFFFFF00";
    public const string Green = "#FF008000";
    public const string Blue = "#FF0000FF";
    public const string Black = "#FF000000";
    public const string Gray = "#FF808080";
    public const string White = "#FFFFFFFF";
}
