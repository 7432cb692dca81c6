using Obvabex.Application.Helpers;
using Obvabex.Application.Properties;
using Xunit;

namespace Obvabex.Tests.App;

public class SettingsTests {
    [Fact]
    public void CesCounters_AreKeptPerTool() {
        var settings = Settings.Default;
        var asked = new DateTime(2024, 5, 1, 10, 30, 0);

        settings.SetCesAmount(SidePanelType.BatchUnlock, 0);
        settings.SetCesAmount(SidePanelType.BatchLock, 5);
        settings.IncreaseCesAmount(SidePanelType.BatchUnlock);
        settings.IncreaseCesAmount(SidePanelType.BatchUnlock);
        settings.SetCesAsked(SidePanelType.BatchUnlock, asked);

        Assert.Equal(2, settings.GetCesAmount(SidePanelType.BatchUnlock));
        Assert.Equal(5, settings.GetCesAmount(SidePanelType.BatchLock));
        Assert.Equal(asked, settings.GetCesAsked(SidePanelType.BatchUnlock));
        Assert.Equal(DateTime.MinValue, settings.GetCesAsked(SidePanelType.Nothing));
        Assert.Equal(0, settings.GetCesAmount(SidePanelType.Nothing));
    }
}
