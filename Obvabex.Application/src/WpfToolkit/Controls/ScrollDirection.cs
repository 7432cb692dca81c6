/*
 * Scroll axis choice, where Vertical is 0 and so the default.
 */
namespace WpfToolkit.Controls
{
    public enum ScrollDirection
    {
        Vertical,
        Horizontal
    }
}
