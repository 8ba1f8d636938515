using System.Diagnostics.CodeAnalysis;

namespace RpgMakerSaveEdit
{
    public abstract class DictionaryValueProxy
    {
        /// <summary>
        /// The non-generic entry point lets the type arguments be inferred. The key must exist, and
        /// its current value must be a TValue.
        /// </summary>
        public static bool TryCreate<TKey, TValue, TDictionaryValue>(string name, TKey key, System.Collections.Generic.IDictionary<TKey, TDictionaryValue> dict, out DictionaryValueProxy<TValue> proxy)
            where TValue : TDictionaryValue
        {
            TDictionaryValue rawValue;
            if (dict.TryGetValue(key, out rawValue) && rawValue is TValue)
            {
                proxy = new DictionaryValueProxy<TKey, TValue, TDictionaryValue>(name, key, dict);
                return true;
            }

            proxy = null;
            return false;
        }
    }

    /// <summary>
    /// Exposes the value as TValue even when the dictionary stores a wider type such as object.
    /// </summary>
    public abstract class DictionaryValueProxy<TValue> : IGameValue<TValue>
    {
        public abstract TValue Value { get; set; }

        protected DictionaryValueProxy(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public GameValueGrouping Group { get; set; }
    }

    public class DictionaryValueProxy<TKey, TValue, TDictionaryValue> : DictionaryValueProxy<TValue>
        where TValue : TDictionaryValue
    {
        public DictionaryValueProxy(string name, TKey key, System.Collections.Generic.IDictionary<TKey, TDictionaryValue> dict)
            : base(name)
        {
            Key = key;
            Dict = dict;
        }

        /// <summary>
        /// Every read and write goes to the live dictionary. A removed key throws, and a value of
        /// another type fails the cast.
        /// </summary>
        public override TValue Value
        {
            get { return (TValue)Dict[Key]; }
            set { Dict[Key] = value; }
        }

        private TKey Key { get; }

        private System.Collections.Generic.IDictionary<TKey, TDictionaryValue> Dict { get; }
    }
}
