// Stands in for AsyncAwaitBestPractices.MVVM.IAsyncCommand (package not served here).
using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM;

/// <summary>
/// A command whose work is a task.
/// </summary>
public interface IAsyncCommand : ICommand
{
    Task ExecuteAsync();

    void RaiseCanExecuteChanged();
}
