// Stands in for Rg.DiffUtils.IDiffEqualityComparer<T> (package not served here).
namespace Rg.DiffUtils;

/// <summary>
/// Tells whether an old and a new item stand for the same entry.
/// </summary>
public interface IDiffEqualityComparer<in T>
{
    bool CompareItems(T oldItem, T newItem);
}
