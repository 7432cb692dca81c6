/*
 * Item spacing modes: none, uniform, between items only, or at start and end only.
 */
namespace WpfToolkit.Controls
{
    public enum SpacingMode
    {
        None,
        Uniform,
        BetweenItemsOnly,
        StartAndEndOnly
    }
}
