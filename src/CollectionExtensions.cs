using System.Collections.Generic;

namespace RpgMakerSaveEdit
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Returns false with a default value if the key is missing, the value is null, or the type
        /// differs.
        /// </summary>
        public static bool TryGetValueOfType<T>(this IDictionary<string, object> dict, string key, out T value)
        {
            object rawValue;
            if (dict.TryGetValue(key, out rawValue) && rawValue is T)
            {
                value = (T)rawValue;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
