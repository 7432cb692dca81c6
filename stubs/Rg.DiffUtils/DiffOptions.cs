// Stands in for Rg.DiffUtils.DiffOptions (package not served here).
namespace Rg.DiffUtils;

/// <summary>
/// How <see cref="DiffObservableCollection{T}"/> reports a replacement.
/// </summary>
public class DiffOptions
{
    /// <summary>
    /// True reports the whole replacement as one reset; false reports each insert, move and
    /// removal.
    /// </summary>
    public bool AllowBatching { get; set; } = true;
}
