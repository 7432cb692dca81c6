// Stands in for AsyncAwaitBestPractices.MVVM.AsyncCommand<T> (package not served here).
namespace AsyncAwaitBestPractices.MVVM;

/// <summary>
/// Runs a task taking the command parameter when executed.
/// </summary>
public class AsyncCommand<T> : IAsyncCommand<T>
{
    private readonly Func<T, Task> _execute;
    private readonly Func<object, bool> _canExecute;
    private readonly Action<Exception> _onException;
    private readonly bool _continueOnCapturedContext;

    public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null, bool continueOnCapturedContext = false)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
        _onException = onException;
        _continueOnCapturedContext = continueOnCapturedContext;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

    public async Task ExecuteAsync(T parameter) => await _execute(parameter).ConfigureAwait(_continueOnCapturedContext);

    /// <summary>
    /// In this stub, a parameter of another type runs the task with default(T), unlike
    /// AsyncAwaitBestPractices, which throws InvalidCommandParameterException.
    /// </summary>
    public void Execute(object parameter) => ExecuteAsync(parameter is T value ? value : default).SafeFireAndForget(_onException, _continueOnCapturedContext);

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
