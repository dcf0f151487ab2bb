using System.Collections.Generic;

namespace quameVik.CoreCefSharp.Extension
{
    public static class DictionaryExtension
    {
        public static void AddValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary != null && key != null) dictionary[key] = value;
        }

        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary != null && key != null && dictionary.TryGetValue(key, out var value) ? value : default;
        }

        public static Dictionary<TKey, TValue> Cloneable<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return dictionary == null ? new Dictionary<TKey, TValue>() : new Dictionary<TKey, TValue>(dictionary);
        }

        public static bool RemoveKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary != null && key != null && dictionary.Remove(key);
        }
    }
}
