using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obvabex.Application.Helpers;

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }

    /// <summary>
    /// Runs action only on the items that match predicate.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action, Func<T, bool> predicate)
    {
        foreach (var item in source)
        {
            if (predicate(item))
            {
                action(item);
            }
        }
    }

    /// <summary>
    /// Runs body on the items in parallel, as far as the options' MaxDegreeOfParallelism allows,
    /// until their CancellationToken is cancelled.
    /// </summary>
    public static Task ForEachAsync<T>(this IEnumerable<T> source, ParallelOptions parallelOptions, Func<T, Task> body)
    {
        return Parallel.ForEachAsync(source, parallelOptions, async (item, _) => await body(item));
    }
}
