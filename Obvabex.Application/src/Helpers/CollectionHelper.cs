using System.Collections.Generic;

namespace Obvabex.Application;

public static class CollectionHelper
{
    /// <summary>
    /// Items are added one by one, so an ObservableCollection raises one change per item.
    /// </summary>
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
