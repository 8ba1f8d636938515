using System.Collections.Generic;
using System.Linq;

namespace RpgMakerSaveEdit
{
    /// <summary>
    /// Wraps an id-to-count dictionary so that each named item can be edited in a grid and exported
    /// again.
    /// </summary>
    public class RpgItems
    {
        private RpgItems(IDictionary<int, int> dictionary, GameValueGrouping group, string[] names)
        {
            Dictionary = dictionary;
            Group = group;
            Names = names;
        }

        private IDictionary<int, int> Dictionary { get; }

        private GameValueGrouping Group { get; }

        private string[] Names { get; }

        public IEnumerable<IGameValue<int>> GetModel(int idOffset)
        {
            // Position i in Names is the item id. Items with an empty name are never shown.
            for (var i = 0; i < Names.Length; i++)
            {
                var itemName = Names[i];
                if (!string.IsNullOrEmpty(itemName) &&
                    DictionaryValueProxy.TryCreate($"{i + idOffset}: {itemName}", i, Dictionary, out DictionaryValueProxy<int> proxy))
                {
                    proxy.Group = Group;
                    yield return proxy;
                }
            }
        }

        public IEnumerable<KeyValuePair<int, int>> Export()
        {
            // Zero and negative counts are left out, so zero-filled ids are not written back.
            return Dictionary.Where(kv => kv.Value > 0);
        }

        public static RpgItems Create(IEnumerable<KeyValuePair<object, object>> countById, GameValueGrouping group, string[] names)
        {
            var dict = new Dictionary<int, int>();
            foreach (var kv in countById)
            {
                // Keys that convert to the same int collapse into one entry, and the last one
                // wins.
                var key = System.Convert.ToInt32(kv.Key);
                var value = System.Convert.ToInt32(kv.Value);
                dict[key] = value;
            }

            // Every named id needs an entry, or TryCreate would reject it in GetModel.
            for (var i = 0; i < names.Length; i++)
            {
                if (!dict.ContainsKey(i))
                    dict[i] = 0;
            }

            return new RpgItems(dict, group, names);
        }
    }
}
