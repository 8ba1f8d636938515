/*
 * Turns the deserialized JSON graph of an MV save into editable value proxies grouped for display.
 * The graph is made of nested string-keyed dictionaries and object arrays. Every public method
 * walks it through Find, which follows a key path and returns the dictionary holding the found
 * value along with that value. Switches and item lists are rebuilt as new objects and written back
 * into that parent with ReplaceValue, so a later serialization of the same graph picks up the
 * replacements. Name lists come from a separate game data graph and are matched to slots by index.
 */
using System.Collections.Generic;
using System.Linq;

namespace RpgMakerSaveEdit.Mv
{
	/// <summary>
	/// Maps a read MV savegame to more meaningful values.
	/// </summary>
	public class MvMapper
	{
		public static List<IGameValue<int>> GetMappings(object graph)
		{
			var values = new List<IGameValue<int>>();

			// Find's result is not null-checked here, so a graph without a "party" key throws on
			// this line.
			var partyData = Find<Dictionary<string, object>>(graph, "party").Value;
			var partyGroup = new GameValueGrouping("Party");

			// Gold is listed only when TryCreate accepts the "_gold" entry of the party
			// dictionary.
			if (DictionaryValueProxy.TryCreate<string, int, object>("Gold", "_gold", partyData, out DictionaryValueProxy<int> gold))
			{
				gold.Group = partyGroup;
				values.Add(gold);
			}

			// OfType drops actor slots that are not dictionaries, such as null entries.
			var actors = Find<object[]>(graph, "actors", "_data").Value
				.OfType<Dictionary<string, object>>();

			foreach (var actor in actors)
			{
				var name = actor["_name"] as string;
				// An actor with a null or empty name gets no group and contributes no values.
				if (string.IsNullOrEmpty(name))
				{
					continue;
				}

				var group = new GameValueGrouping(name);

				// The cast requires "_exp" to be present and to be a dictionary. Each key is used
				// both in the label and as the lookup key, so key "3" yields "Class 3 XP".
				var classXp = (Dictionary<string, object>)actor["_exp"];
				foreach (var xp in classXp)
				{
					if (DictionaryValueProxy.TryCreate<string, int, object>($"Class {xp.Key} XP", xp.Key, classXp, out DictionaryValueProxy<int> xpValue))
					{
						xpValue.Group = group;
						values.Add(xpValue);
					}
				}

				// Bonus stats are mapped only when "_paramPlus" is an array with exactly one slot
				// per entry in RpgStats.Names, and slot i is paired with name i.
				if (actor.TryGetValueOfType<object[]>("_paramPlus", out var stats) && stats.Length == RpgStats.Names.Length)
				{
					for (var i = 0; i < RpgStats.Names.Length; i++)
					{
						var statName = RpgStats.Names[i];
						if (ArrayValueProxy<int>.TryCreate($"Bonus {statName}", i, stats, out ArrayValueProxy<int> statValue))
						{
							statValue.Group = group;
							values.Add(statValue);
						}
					}
				}
			}

			return values;
		}

		/// <summary>
		/// Returns an empty list when the graph has no switches._data path. Create receives the
		/// array by ref, so whatever array it leaves in switchData is stored back under "_data".
		/// </summary>
		public static IReadOnlyList<IGameValue<bool>> GetSwitches(object graph, params string[] switchNames)
		{
			var graphEntry = Find<object[]>(graph, "switches", "_data");
			if (graphEntry != null)
			{
				object[] switchData = graphEntry.Value;
				var switches = RpgSwitches.Create(ref switchData, 0, switchNames);
				graphEntry.ReplaceValue(switchData);
				return switches;
			}

			return new List<IGameValue<bool>>();
		}

		public static IReadOnlyList<IGameValue<int>> GetVariables(object graph, params string[] variableNames)
		{
			var graphEntry = Find<object[]>(graph, "variables", "_data");
			if (graphEntry != null)
			{
				object[] variableData = graphEntry.Value;
				var variables = new List<IGameValue<int>>();

				// Name i pairs with slot i, and the loop stops at the shorter array. Slot i is
				// variable i, so the label reads "i: name".
				for (int i = 0; i < variableNames.Length && i < variableData.Length; i++)
				{
					string name = variableNames[i];
					if(string.IsNullOrEmpty(name))
					{
						continue;
					}

					// A slot holding anything other than an int, such as null, is skipped.
					if(!(variableData[i] is int))
					{
						continue;
					}

					variables.Add(new ArrayValueProxy<int>($"{i}: {name}", i, variableData));
				}

				return variables;
			}

			return new List<IGameValue<int>>();
		}

		/// <summary>
		/// Expects a graph whose top-level "switches" key holds the names array directly, not the
		/// save's "switches._data".
		/// </summary>
		public static string[] GetSwitchNames(object graph)
		{
			return GetVariableNames(graph, "switches");
		}

		public static string[] GetVariableNames(object graph)
		{
			return GetVariableNames(graph, "variables");
		}

		/// <summary>
		/// Each category is replaced in the graph by an RpgItems object before its model is read.
		/// The three models are concatenated in the order items, weapons, armors.
		/// </summary>
		public static IReadOnlyList<IGameValue<int>> GetItems(object graph, string[] itemNames, string[] weaponNames, string[] armorNames)
		{
			var items = GetItems(graph, new GameValueGrouping("Items"), itemNames, "party", "_items");
			var weapons = GetItems(graph, new GameValueGrouping("Weapons"), weaponNames, "party", "_weapons");
			var armors = GetItems(graph, new GameValueGrouping("Armors"), armorNames, "party", "_armors");

			var retval = new List<IGameValue<int>>();
			retval.AddRange(items.GetModel(0));
			retval.AddRange(weapons.GetModel(0));
			retval.AddRange(armors.GetModel(0));

			return retval;
		}

		public static string[] GetItemNames(object[] graph)
		{
			var retval = new List<string>();
			// Position i is id i, so a non-object entry, such as the null at 0, gets a null name.
			foreach (object item in graph)
			{
				retval.Add((item as Dictionary<string, object>)?["name"] as string);
			}

			return retval.ToArray();
		}

		/// <summary>
		/// The found dictionary stores counts under string keys, and each key is parsed to an int
		/// id, e.g. "12" becomes 12. int.Parse throws on any non-numeric key, and a missing path
		/// throws on graphEntry.Value. The entry is then replaced by the RpgItems itself, which
		/// MvSavedGame's GameItemsConverter turns back into a dictionary on save.
		/// </summary>
		private static RpgItems GetItems(object graph, GameValueGrouping group, string[] itemNames, params string[] path)
		{
			var graphEntry = Find<Dictionary<string, object>>(graph, path);
			var items = RpgItems.Create(graphEntry.Value.Select(kv => new KeyValuePair<object, object>(int.Parse(kv.Key), kv.Value)), group, itemNames);
			graphEntry.ReplaceValue(items);

			return items;
		}

		private static string[] GetVariableNames(object graph, string key)
		{
			var graphEntry = Find<object[]>(graph, key);
			if (graphEntry == null)
			{
				return null;
			}

			var variables = graphEntry.Value;
			if (variables == null)
			{
				return null;
			}

			// Cast<string> throws if any entry is a non-null value that is not a string. Null
			// entries pass through as null names.
			return variables.Cast<string>().ToArray();
		}

		/// <summary>
		/// Walks the key path from the root, going down one dictionary level per key. It returns
		/// null as soon as a level is not a dictionary or lacks the key. Example: the path
		/// ("party", "_items") pushes the root and then the party dictionary, so the entry's parent
		/// is the party dictionary. The value is cast with as, so a value of the wrong type gives
		/// an entry whose Value is null. An empty path throws at Peek.
		/// </summary>
		private static GraphEntry<T> Find<T>(object graph, params string[] paths) where T : class
		{
			var stack = new Stack<Dictionary<string, object>>();
			foreach (var path in paths)
			{
				var parentGraph = graph as Dictionary<string, object>;
				stack.Push(parentGraph);
				if (parentGraph == null || !parentGraph.TryGetValue(path, out graph))
				{
					return null;
				}
			}

			return new GraphEntry<T>(stack.Peek(), paths.Last(), graph as T);
		}

		/// <summary>
		/// Binds a found value to its parent dictionary and key, so a caller can swap in a new
		/// object without walking the path again.
		/// </summary>
		private class GraphEntry<T>
		{
			public GraphEntry(Dictionary<string, object> parent, string key, T value)
			{
				this.Parent = parent;
				this.Key = key;
				this.Value = value;
			}

			public T Value { get; }

			private Dictionary<string, object> Parent { get; }

			private string Key { get; }

			public void ReplaceValue(object value)
			{
				this.Parent[this.Key] = value;
			}
		}
	}
}
