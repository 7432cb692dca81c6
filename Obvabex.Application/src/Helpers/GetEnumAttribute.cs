using System.Reflection;

namespace Obvabex.Application.Helpers;

public static class GetEnumAttribute
{
    /// <summary>
    /// True when the tool's field carries [RunAsync].
    /// </summary>
    public static bool CanRunAsync(SidePanelType type)
    {
        return typeof(SidePanelType).GetField(type.ToString())?.GetCustomAttribute<RunAsyncAttribute>() != null;
    }
}
