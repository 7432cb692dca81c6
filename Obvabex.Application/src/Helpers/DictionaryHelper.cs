using System.Collections.Generic;
using System.Linq;

namespace Obvabex.Application.Helpers;

public static class DictionaryHelper
{
    /// <summary>
    /// The first key holding value, or the key type's default when none does.
    /// </summary>
    public static TKey GetSelectedType<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TValue value)
    {
        return dictionary.FirstOrDefault(pair => EqualityComparer<TValue>.Default.Equals(pair.Value, value)).Key;
    }

    /// <summary>
    /// The value under key, or the value type's default when the key is missing.
    /// </summary>
    public static TValue GetSelectedValue<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key)
    {
        return dictionary.TryGetValue(key, out var value) ? value : default;
    }
}
