/*
 * Checks that copying the welcome file puts a byte-for-byte copy of the shipped file at the user's
 * path the first time, and leaves an existing user copy untouched on later calls. The test deletes
 * the user copy both before and after it runs.
 */
using Obvabex.Application.Services;
using Xunit;

namespace Obvabex.Tests.App;

public class DocumentStorageTests {
    [Fact]
    public void CopyWelcomeFile_CopiesTheShippedFile_AndKeepsTheUsersChanges() {
        var storage = new DocumentStorageService();
        var userCopy = storage.GetWelcomeFilePath();
        try {
            if (File.Exists(userCopy))
                File.Delete(userCopy);
            storage.CopyWelcomeFile();
            // GetWelcomeFilePath(true) is the source path the copy is compared against.
            Assert.Equal(File.ReadAllBytes(storage.GetWelcomeFilePath(true)), File.ReadAllBytes(userCopy));

            // Overwriting the copy and then calling CopyWelcomeFile again shows that an existing
            // file is kept, not replaced.
            File.WriteAllText(userCopy, "changed");
            storage.CopyWelcomeFile();
            Assert.Equal("changed", File.ReadAllText(userCopy));
        }
        finally {
            if (File.Exists(userCopy))
                File.Delete(userCopy);
        }
    }
}
