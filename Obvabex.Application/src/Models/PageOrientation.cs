/*
 * Page orientation, where Portrait is 0 and so the default.
 */
namespace Obvabex.Application.Models
{
    public enum PageOrientation { Portrait, Landscape }
}
