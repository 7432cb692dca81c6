using System.Threading.Tasks;

namespace ObvaBex.Desktop.Auth.Services;

/// <summary>
/// Typed read and write of cached data stored in files at caller-given paths.
/// </summary>
public interface ICacheService
{
    void SaveFileContent<T>(T content, string userDataFilePath);
    T ReadFileContent<T>(string userDataFilePath);
    Task<T> ReadFileContentAsync<T>(string authDataFilePath);
}
