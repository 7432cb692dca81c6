/*
 * Declares generic saving of typed content to a file path and reading it back, both synchronously
 * and asynchronously.
 */
using System.Threading.Tasks;

namespace ObvaBex.Desktop.Auth.Services;

public interface ICacheService
{
    void SaveFileContent<T>(T content, string filePath);
    T ReadFileContent<T>(string filePath);
    Task<T> ReadFileContentAsync<T>(string filePath);
}
