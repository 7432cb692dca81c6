// Stands in for AsyncAwaitBestPractices.MVVM.AsyncCommand (package not served here).
namespace AsyncAwaitBestPractices.MVVM;

/// <summary>
/// Runs a task when executed; exceptions go to <c>onException</c> (or are rethrown on the
/// captured context when none is given).
/// </summary>
public class AsyncCommand : IAsyncCommand
{
    private readonly Func<Task> _execute;
    private readonly Func<object, bool> _canExecute;
    private readonly Action<Exception> _onException;
    private readonly bool _continueOnCapturedContext;

    public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null, bool continueOnCapturedContext = false)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
        _onException = onException;
        _continueOnCapturedContext = continueOnCapturedContext;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

    public async Task ExecuteAsync() => await _execute().ConfigureAwait(_continueOnCapturedContext);

    public void Execute(object parameter) => ExecuteAsync().SafeFireAndForget(_onException, _continueOnCapturedContext);

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
