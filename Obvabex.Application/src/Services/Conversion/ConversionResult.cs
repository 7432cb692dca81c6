/*
 * Carries the outcome of one conversion: the document, a failure flag, the elapsed time and the
 * error text.
 */
namespace Obvabex.Application.Services.Conversion;

public class ConversionResult
{
    public ConvertedDocument ConvertedDocument { get; set; }
    public bool IsFailed { get; set; }
    public int ElapsedMilliseconds { get; set; }
    public string ExceptionMessage { get; set; }
}
