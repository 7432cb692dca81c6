/*
 * Adapts a task for binding: the status properties read the wrapped task live, and RunTask raises
 * their change notifications once the task ends.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Obvabex.Application.ViewModels
{
    /// <summary>
    /// Wraps a task for binding: RunTask awaits it and then raises the changed state.
    /// </summary>
    public class NotifyTaskCompletion : INotifyPropertyChanged
    {
        private readonly Task _task;

        public NotifyTaskCompletion(Task task)
        {
            _task = task;
        }

        public TaskStatus Status => _task.Status;
        public bool IsSuccessfullyCompleted => _task.Status == TaskStatus.RanToCompletion;
        public bool IsFaulted => _task.IsFaulted;
        /// <summary>
        /// Holds only the first inner exception of the task's AggregateException, and is null while
        /// the task has not faulted.
        /// </summary>
        public Exception InnerException => _task.Exception?.InnerException;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Async void, so callers cannot await it. The four notifications come after the task ends,
        /// whether it succeeded, faulted or was canceled, on the context captured at the await.
        /// </summary>
        public async void RunTask()
        {
            try
            {
                await _task;
            }
            catch
            {
                // The failure is reported through IsFaulted and InnerException.
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFaulted)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InnerException)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSuccessfullyCompleted)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
        }
    }
}
