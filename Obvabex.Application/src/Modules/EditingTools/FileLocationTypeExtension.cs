/*
 * Turns a FileLocationType into its localized display text from the translation resources, for use
 * inside this assembly only.
 */
using Obvabex.Translations;

namespace Obvabex.Application.Modules.EditingTools
{
    internal static class FileLocationTypeExtension
    {
        /// <summary>
        /// Any value not listed, such as one cast from an unknown integer, falls to the discard arm
        /// and yields an empty string.
        /// </summary>
        public static string EnumToString(this FileLocationType fileLocationType) => fileLocationType switch
        {
            FileLocationType.OriginalFolder => Resource.FileLocation_Original,
            FileLocationType.ObvabexFolder => Resource.FileLocation_Obvabex,
            FileLocationType.Desktop => Resource.FileLocation_Desktop,
            FileLocationType.PickLocation => Resource.FileLocation_PickLocation,
            _ => string.Empty,
        };
    }
}
