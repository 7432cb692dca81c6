using System;
using System.Threading;
using System.Threading.Tasks;
using Obvabex.Desktop.Services.Models;

namespace Obvabex.Desktop.Services;

public enum FileTaskTool
{
    WordToPdf,
    ExcelToPdf,
    PowerPointToPdf
}

public interface IFileTaskService
{
    /// <summary>
    /// Progress reports the current stage with a numeric amount; the result tells whether the task
    /// succeeded.
    /// </summary>
    Task<bool> RunTaskAsync(FileTask task, Action<FileTaskStatus, double> progress, CancellationToken cancellationToken);
}
