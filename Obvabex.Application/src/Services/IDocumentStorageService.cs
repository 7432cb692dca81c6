/*
 * Gets the welcome file path, copies the welcome file, and shows a file in its folder.
 */
namespace Obvabex.Application.Services
{
    public interface IDocumentStorageService
    {
        string GetWelcomeFilePath(bool local = false);

        void OpenInFolder(string filePath);

        void CopyWelcomeFile();
    }
}
