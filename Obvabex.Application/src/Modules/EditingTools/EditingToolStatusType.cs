/*
 * Tool status with fixed values: default 0, processing 1, processed 2.
 */
namespace Obvabex.Application.Modules.EditingTools
{
    public enum EditingToolStatusType
    {
        IsDefault = 0,
        IsProcessing = 1,
        IsProcessed = 2
    }
}
