/*
 * Stages a file task can report, from uploading through done.
 */
namespace Obvabex.Desktop.Services.Models;

public enum FileTaskStatus
{
    Uploading,
    Processing,
    Downloading,
    Done,
}
