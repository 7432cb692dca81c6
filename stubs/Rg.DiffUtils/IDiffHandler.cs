// Stands in for Rg.DiffUtils.IDiffHandler<T> (package not served here).
namespace Rg.DiffUtils;

/// <summary>
/// Matches items and copies a new item's data into the old item kept in the collection.
/// </summary>
public interface IDiffHandler<in T> : IDiffEqualityComparer<T>
{
    void UpdateItem(T oldItem, T newItem);
}
