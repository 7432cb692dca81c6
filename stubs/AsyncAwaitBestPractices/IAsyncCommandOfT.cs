// Stands in for AsyncAwaitBestPractices.MVVM.IAsyncCommand<T> (package not served here).
using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM;

/// <summary>
/// A command whose work is a task taking a parameter of type <typeparamref name="T"/>.
/// </summary>
public interface IAsyncCommand<in T> : ICommand
{
    Task ExecuteAsync(T parameter);

    void RaiseCanExecuteChanged();
}
