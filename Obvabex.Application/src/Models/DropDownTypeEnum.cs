/*
 * Two drop-down layouts: Simple, the default at 0, and Wide.
 */
namespace Obvabex.Application.Models
{
    public enum DropDownTypeEnum { Simple, Wide }
}
