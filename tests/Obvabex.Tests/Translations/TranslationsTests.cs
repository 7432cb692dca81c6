/*
 * Checks that Resource returns the expected English strings, both through its static properties
 * and through its ResourceManager for an explicitly requested culture.
 */
using System.Globalization;
using Obvabex.Translations;
using Xunit;

namespace Obvabex.Tests.Translations;

public class TranslationsTests {
    [Fact]
    public void Resource_ReturnsTheStringItsCommentNames() {
        Assert.Equal("Account & Billing", Resource.AccountSettings);
        // Only the opening sentence is compared, so later text in this entry can change without
        // breaking the test.
        Assert.StartsWith("In order to use Obvabex' services on this machine:", Resource._1o3mn4);
        Assert.Equal("This may be because you're using an outdated version.\nPlease update to the latest version and check if the issue persists.",
            Resource.UpdateAvailable_Message2);
    }

    [Fact]
    public void Resource_FallsBackToTheNeutralStrings_ForACultureWithoutResources() {
        // ResourceManager walks fr-FR, then fr, then the neutral resources, so this passes only
        // while no French resources define this key.
        Assert.Equal("Account & Billing",
            Resource.ResourceManager.GetString("AccountSettings", CultureInfo.GetCultureInfo("fr-FR")));
    }
}
