/*
 * Adapts the option-taking conversion base to services that take no options. Convert passes null
 * as the options. The option-taking overrides forward to the option-free abstract
 * ConversionStrategy and ValidateResult, so a subclass implements only those two methods.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Services.Conversion;

public abstract class DocumentConversionService<TDocument> : DocumentConversionService<TDocument, object>
    where TDocument : ConvertedDocument
{
    public Task<ConversionResult> Convert(TDocument convertedDocument, CancellationToken cancellationToken) => Convert(convertedDocument, null, cancellationToken);
    protected abstract Task<ConvertedFileInfo> ConversionStrategy(TDocument convertedDocument, CancellationToken cancellation = default);
    protected abstract void ValidateResult(ConversionResult result,  ConvertedFileInfo convertedFileInfo);
    /// <summary>
    /// The options argument is dropped here.
    /// </summary>
    protected override Task<ConvertedFileInfo> ConversionStrategy(TDocument convertedDocument, object options, CancellationToken cancellation = default) => ConversionStrategy(convertedDocument, cancellation);
    protected override void ValidateResult(ConversionResult result, object options, ConvertedFileInfo convertedFileInfo) => ValidateResult(result, convertedFileInfo);
}
