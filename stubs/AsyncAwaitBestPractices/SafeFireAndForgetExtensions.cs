// Stands in for AsyncAwaitBestPractices.SafeFireAndForgetExtensions (package not served here).
namespace AsyncAwaitBestPractices;

/// <summary>
/// Runs a task without awaiting it, handing any exception to the given callback.
/// </summary>
public static class SafeFireAndForgetExtensions
{
    public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
    {
        try
        {
            await task.ConfigureAwait(continueOnCapturedContext);
        }
        catch (Exception ex) when (onException != null)
        {
            onException(ex);
        }
    }
}
