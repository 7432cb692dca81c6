/*
 * Typed accessors over ApplicationSettingsBase for per-user values. Each property reads or writes
 * the base indexer under its own name, and the attribute's string is parsed as the default when
 * user.config has no entry. The per-tool CES values are JSON objects kept in two string settings,
 * keyed by the SidePanelType name. The get and set helpers decode the whole object, change one key
 * and encode it again. Assignments change only the in-memory settings and reach user.config when
 * Save is called on the instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Newtonsoft.Json;
using Obvabex.Application.Helpers;

namespace Obvabex.Application.Properties;

/// <summary>
/// The user settings of the application, kept in the user's user.config.
/// </summary>
public sealed partial class Settings : ApplicationSettingsBase
{
    /// <summary>
    /// One shared instance, wrapped by Synchronized so that its reads and writes are serialized
    /// across threads; every caller using Default shares the same pending changes.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool UpgradeRequired
    {
        get => (bool)this[nameof(UpgradeRequired)];
        set => this[nameof(UpgradeRequired)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string AppVersion
    {
        get => (string)this[nameof(AppVersion)];
        set => this[nameof(AppVersion)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string MyLanguage
    {
        get => (string)this[nameof(MyLanguage)];
        set => this[nameof(MyLanguage)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool ShowDefaultReaderWindow
    {
        get => (bool)this[nameof(ShowDefaultReaderWindow)];
        set => this[nameof(ShowDefaultReaderWindow)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool ShowDefaultReaderBar
    {
        get => (bool)this[nameof(ShowDefaultReaderBar)];
        set => this[nameof(ShowDefaultReaderBar)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public int DocumentsProcessed
    {
        get => (int)this[nameof(DocumentsProcessed)];
        set => this[nameof(DocumentsProcessed)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("10")]
    public int NpsProcessLimit
    {
        get => (int)this[nameof(NpsProcessLimit)];
        set => this[nameof(NpsProcessLimit)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("90")]
    public int NpsDayLimit
    {
        get => (int)this[nameof(NpsDayLimit)];
        set => this[nameof(NpsDayLimit)] = value;
    }

    /// <summary>
    /// The default parses to DateTime.MinValue, which is also what GetCesAsked returns for a tool
    /// with no entry, so an unset date reads the same in both places.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("0001-01-01T00:00:00")]
    public DateTime NpsLastAsked
    {
        get => (DateTime)this[nameof(NpsLastAsked)];
        set => this[nameof(NpsLastAsked)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("0001-01-01T00:00:00")]
    public DateTime CesLastAsked
    {
        get => (DateTime)this[nameof(CesLastAsked)];
        set => this[nameof(CesLastAsked)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("1")]
    public int CesDayLimit
    {
        get => (int)this[nameof(CesDayLimit)];
        set => this[nameof(CesDayLimit)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("30")]
    public int CesToolDayLimit
    {
        get => (int)this[nameof(CesToolDayLimit)];
        set => this[nameof(CesToolDayLimit)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("3")]
    public int CesProcessLimit
    {
        get => (int)this[nameof(CesProcessLimit)];
        set => this[nameof(CesProcessLimit)] = value;
    }

    /// <summary>
    /// Per tool, the date its CES survey was last asked, as JSON.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string CesAskedPerTool
    {
        get => (string)this[nameof(CesAskedPerTool)];
        set => this[nameof(CesAskedPerTool)] = value;
    }

    /// <summary>
    /// Per tool, the runs since its CES survey was last asked, as JSON.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string CesAmountPerTool
    {
        get => (string)this[nameof(CesAmountPerTool)];
        set => this[nameof(CesAmountPerTool)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string CustomSelectedPath
    {
        get => (string)this[nameof(CustomSelectedPath)];
        set => this[nameof(CustomSelectedPath)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public int ProcessedFileSelectedPath
    {
        get => (int)this[nameof(ProcessedFileSelectedPath)];
        set => this[nameof(ProcessedFileSelectedPath)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public int SelectedCompression
    {
        get => (int)this[nameof(SelectedCompression)];
        set => this[nameof(SelectedCompression)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public int SelectedNumberPagePosition
    {
        get => (int)this[nameof(SelectedNumberPagePosition)];
        set => this[nameof(SelectedNumberPagePosition)] = value;
    }

    /// <summary>
    /// Read and written by the tracking service through the indexer.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string GeoIpCountry
    {
        get => (string)this[nameof(GeoIpCountry)];
        set => this[nameof(GeoIpCountry)] = value;
    }

    /// <summary>
    /// The saved light-editing tool presets by key, as JSON (see SettingsHelper).
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string ToolPresets
    {
        get => (string)this[nameof(ToolPresets)];
        set => this[nameof(ToolPresets)] = value;
    }

    /// <summary>
    /// Decodes the whole CesAskedPerTool object on each call; a tool with no key, or an empty
    /// setting, gives DateTime.MinValue.
    /// </summary>
    public DateTime GetCesAsked(SidePanelType tool)
    {
        // tool.ToString() yields the enum member name, which is the same key SetCesAsked writes.
        return Read<DateTime>(CesAskedPerTool).TryGetValue(tool.ToString(), out var asked) ? asked : DateTime.MinValue;
    }

    /// <summary>
    /// Reads, changes and writes back the whole object: entries for other tools are kept and an
    /// existing key for this tool is overwritten. For example, an empty setting plus one call
    /// yields an object with a single key named after the tool.
    /// </summary>
    public void SetCesAsked(SidePanelType tool, DateTime asked)
    {
        var values = Read<DateTime>(CesAskedPerTool);
        values[tool.ToString()] = asked;
        CesAskedPerTool = JsonConvert.SerializeObject(values);
    }

    public int GetCesAmount(SidePanelType tool)
    {
        // A missing tool or an empty setting counts as zero.
        return Read<int>(CesAmountPerTool).TryGetValue(tool.ToString(), out var amount) ? amount : 0;
    }

    /// <summary>
    /// Uses the same read-modify-write as SetCesAsked, on the counts object.
    /// </summary>
    public void SetCesAmount(SidePanelType tool, int amount)
    {
        var values = Read<int>(CesAmountPerTool);
        values[tool.ToString()] = amount;
        CesAmountPerTool = JsonConvert.SerializeObject(values);
    }

    public void IncreaseCesAmount(SidePanelType tool)
    {
        // A tool with no entry goes from 0 to 1; one stored at 2 becomes 3.
        SetCesAmount(tool, GetCesAmount(tool) + 1);
    }

    /// <summary>
    /// Shared decoder for both per-tool settings: null or empty text gives an empty dictionary, and
    /// so does JSON that is the literal null, while malformed JSON throws from JsonConvert. A new
    /// dictionary is returned on each call, so callers may change it freely.
    /// </summary>
    private static Dictionary<string, T> Read<T>(string json)
    {
        return string.IsNullOrEmpty(json)
            ? new Dictionary<string, T>()
            : JsonConvert.DeserializeObject<Dictionary<string, T>>(json) ?? new Dictionary<string, T>();
    }
}
