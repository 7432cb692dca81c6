/*
 * Bundles the five document services used by the batch tools into one injectable object. A batch
 * tab and the side panels it creates can then reach compression, conversion, protection, merge and
 * image-to-PDF work through a single dependency. The constructor supplies each service.
 */
using Obvabex.Application.Modules.EditingTools;

namespace Obvabex.Application.Modules.BatchTools;

public class BatchProcessService : IBatchProcessService
{
    public BatchProcessService(
        ICompressionService compressionService,
        IConversionService conversionService,
        IProtectionService protectionService,
        IMergeService mergeService,
        IImageToPdfService imageToPdfService)
    {
        CompressionService = compressionService;
        ConversionService = conversionService;
        ProtectionService = protectionService;
        MergeService = mergeService;
        ImageToPdfService = imageToPdfService;
    }
    
    public ICompressionService CompressionService { get; set; }
    public IConversionService ConversionService { get; set; }
    public IProtectionService ProtectionService { get; set; }
    public IMergeService MergeService { get; set; }
    public IImageToPdfService ImageToPdfService { get; set; }
}
