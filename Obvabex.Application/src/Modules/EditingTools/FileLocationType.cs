/*
 * Output location choices with fixed values 0 to 3, each tagged with a hyphenated Description key
 * such as pick-location.
 */
using System.ComponentModel;

namespace Obvabex.Application.Modules.EditingTools
{
    public enum FileLocationType
    {
        [Description("original-folder")]
        OriginalFolder = 0,
        [Description("obvabex-folder")]
        ObvabexFolder = 1,
        [Description("desktop")]
        Desktop = 2,
        [Description("pick-location")]
        PickLocation = 3
    }
}
