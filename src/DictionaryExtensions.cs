using System;
using System.Collections.Generic;
public static class DictionaryExtensions
{
    /// <summary>
    /// Returns false when the key is missing; when the key is present, a null value passed in throws,
    /// because Equals is called on it.
    /// </summary>
    public static bool ContainsKeyValuePair<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        TValue _storedValue;
        return dictionary.TryGetValue(key, out _storedValue) && value.Equals(_storedValue);
    }
}
