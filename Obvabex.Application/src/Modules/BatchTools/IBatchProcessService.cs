/*
 * Groups the compression, conversion, protection, merge and image-to-PDF services for batch tools
 * as settable properties.
 */
using Obvabex.Application.Modules.EditingTools;

namespace Obvabex.Application.Modules.BatchTools
{
    public interface IBatchProcessService
    {
        ICompressionService CompressionService { get; set; }
        IConversionService ConversionService { get; set; }
        IProtectionService ProtectionService { get; set; }
        IMergeService MergeService { get; set; }
        IImageToPdfService ImageToPdfService { get; set; }
    }
}
