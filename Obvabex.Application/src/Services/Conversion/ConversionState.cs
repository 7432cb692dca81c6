/*
 * Conversion states numbered 0 to 6: waiting, uploading, processing and downloading, then
 * processed or failed.
 */
namespace Obvabex.Application.Services.Conversion
{
    public enum ConversionState
    {
        None = 0,
        Waiting = 1,
        Uploading = 2,
        Processing = 3,
        Downloading = 4,
        Processed = 5,
        Failed = 6,
    }
}
