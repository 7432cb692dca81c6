/*
 * Tests RecentFilesService through a private Messenger instance, so document events reach only
 * that service. The service keeps its list in a file under Constants.PathToLocalFolder, which the
 * constructor and Dispose both delete. Listed files are created for real in a temporary folder,
 * because entries whose file is gone are dropped. Send wraps a path in the FileInfo notification
 * the service listens for.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Logging.Abstractions;
using ObvaBex.Desktop.Extensions;
using Obvabex.Application.Messenger;
using Obvabex.Application.Services;
using Xunit;
using FileInfo = Obvabex.Application.Messenger.FileInfo;

namespace Obvabex.Tests.App;

/// <summary>
/// RecentFilesService keeps its list in the local folder; the tests of this class run one after
/// the other and start from no list.
/// </summary>
public class RecentFilesTests : IDisposable {
    private readonly string _folder = Directory.CreateTempSubdirectory("recent").FullName;
    /// <summary>
    /// Every RecentFilesService reads this same file, which is how a second instance sees the first
    /// one's list.
    /// </summary>
    private readonly string _listFile = Path.Combine(Constants.PathToLocalFolder, "SPdf_rd.tmp");
    private readonly Messenger _messenger = new();
    private readonly DocumentStorageService _storage = new();

    public RecentFilesTests() {
        File.Delete(_listFile);
    }

    public void Dispose() {
        File.Delete(_listFile);
        Directory.Delete(_folder, true);
    }

    private string NewFile(string name) {
        var path = Path.Combine(_folder, name);
        // The file only needs to exist; its content is a single PDF header line.
        File.WriteAllText(path, "%PDF-1.4");
        return path;
    }

    private void Send(MessengerEnum type, string path) =>
        _messenger.Send(new MessengerNotification<FileInfo>(this, new FileInfo { FilePath = path, FileName = Path.GetFileName(path) }, type));

    [Fact]
    public void LoadedAndSavedDocuments_AppearNewestFirst_AndSurviveARestart() {
        var service = new RecentFilesService(_messenger, _storage, NullLogger<RecentFilesService>.Instance);
        var opened = NewFile("opened.pdf");
        var saved = NewFile("saved.pdf");
        var reloads = new List<MessengerNotification<bool>>();
        // ReloadRecentFiles notifications arrive as bool messages on the same messenger.
        _messenger.Register<MessengerNotification<bool>>(this, reloads.Add);

        Send(MessengerEnum.DocLoaded, opened);
        Send(MessengerEnum.DocSaved, saved);
        // Loading opened.pdf again moves it back to the front instead of adding a duplicate,
        // giving the order opened, then saved.
        Send(MessengerEnum.DocLoaded, opened);
        // A close neither adds the file nor triggers a reload, which is why four sends produce
        // three reloads.
        Send(MessengerEnum.DocClosed, NewFile("closed.pdf"));

        Assert.Equal(new[] { "opened.pdf", "saved.pdf" }, service.GetRecent(10).Take(2).Select(f => f.Filename));
        Assert.Equal(3, reloads.Count(m => m.Type == MessengerEnum.ReloadRecentFiles));
        // A new service on a fresh messenger reads the saved file, so the order and full paths
        // survive a restart.
        var restarted = new RecentFilesService(new Messenger(), _storage, NullLogger<RecentFilesService>.Instance);
        Assert.Equal(new[] { opened, saved }, restarted.GetRecent(10).Take(2).Select(f => f.Path));
    }

    [Fact]
    public void List_KeepsThirtyNewest_AndDropsFilesThatAreGone() {
        var service = new RecentFilesService(_messenger, _storage, NullLogger<RecentFilesService>.Instance);
        var files = Enumerable.Range(1, 31).Select(i => NewFile($"f{i}.pdf")).ToList();
        // Adding f1 through f31 in order keeps the newest 30: f31 first and f1 dropped.
        files.ForEach(service.Add);

        var recent = service.GetRecent(100);
        Assert.Equal(30, recent.Count);
        Assert.Equal("f31.pdf", recent[0].Filename);
        Assert.DoesNotContain(recent, f => f.Filename == "f1.pdf");
        // The count argument caps how many entries come back.
        Assert.Equal(3, service.GetRecent(3).Count);

        // files[30] is f31.pdf; once it is deleted it is skipped and f30.pdf becomes first.
        File.Delete(files[30]);
        Assert.Equal("f30.pdf", service.GetRecent(100)[0].Filename);
    }

    [Fact]
    public void EmptyList_ShowsTheShippedWelcomeFile() {
        var service = new RecentFilesService(_messenger, _storage, NullLogger<RecentFilesService>.Instance);

        // With no list file, the only entry is Welcome.pdf beside the test binaries.
        var welcome = Assert.Single(service.GetRecent(10));

        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Welcome.pdf"), welcome.Path);
        Assert.Equal("Welcome.pdf", welcome.Filename);
    }
}
