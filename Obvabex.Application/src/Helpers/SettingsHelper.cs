using System.Collections.Generic;
using Newtonsoft.Json;
using Obvabex.Application.Properties;

namespace Obvabex.Application.Helpers;

/// <summary>
/// Keeps the light-editing tool presets in the user settings, one JSON entry per key.
/// </summary>
public static class SettingsHelper
{
    /// <summary>
    /// Returns default when nothing is saved under key.
    /// </summary>
    public static T GetSavedTool<T>(string key)
    {
        return GetTools().TryGetValue(key, out var json) ? JsonConvert.DeserializeObject<T>(json) : default;
    }

    public static void SaveTool<T>(string key, T tool)
    {
        var tools = GetTools();
        tools[key] = JsonConvert.SerializeObject(tool);
        Settings.Default.ToolPresets = JsonConvert.SerializeObject(tools);
        Settings.Default.Save();
    }

    private static Dictionary<string, string> GetTools()
    {
        var json = Settings.Default.ToolPresets;
        return string.IsNullOrEmpty(json)
            ? new Dictionary<string, string>()
            : JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
    }
}
