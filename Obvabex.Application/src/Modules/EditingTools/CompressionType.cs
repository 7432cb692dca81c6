/*
 * Compression strength with explicit values: Basic 0 and Strong 1.
 */
namespace Obvabex.Application.Modules.EditingTools
{
    public enum CompressionType
    {
        Basic = 0,
        Strong = 1
    }
}
