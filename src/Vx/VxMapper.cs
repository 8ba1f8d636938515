using System.Collections.Generic;
using System.Linq;

namespace RpgMakerSaveEdit.Vx
{
	/// <summary>
	/// Maps the dumps RbReader reads from a VX or VX Ace save to meaningful values. Every value
	/// handed out is also added to patches, which Save hands to RbWriter.Patch.
	/// </summary>
	public static class VxMapper
	{
		/// <summary>
		/// Party gold, then each named actor's XP and stat bonuses. A VX Ace actor's @exp is a
		/// hash of class id to XP, a VX actor's one integer.
		/// </summary>
		public static List<IGameValue<int>> GetMappings(object[] graph, ICollection<IPatchableRbValue> patches)
		{
			var values = new List<IGameValue<int>>();

			if (Find(graph, "Game_Party").TryGetMember("@gold", out RbInteger gold))
			{
				values.Add(new RbIntegerProxy("Gold", new GameValueGrouping("Party"), gold));
			}

			var actors = (RbArray)Find(graph, "Game_Actors")["@data"];
			foreach (RbObject actor in actors.Value.OfType<RbObject>())
			{
				// Actors without a name get no group and no values.
				if (!actor.TryGetString("@name", out string name))
				{
					continue;
				}

				var group = new GameValueGrouping(name);

				if (actor.TryGetMember("@exp", out RbInteger exp))
				{
					values.Add(new RbIntegerProxy("XP", group, exp));
				}
				else if (actor.TryGetMember("@exp", out KeyValuePair<object, object>[] classXp))
				{
					foreach (var xp in classXp.Where(kv => kv.Value is RbInteger))
					{
						values.Add(new RbIntegerProxy($"Class {xp.Key} XP", group, (RbInteger)xp.Value));
					}
				}

				// As for MV, bonuses are mapped only when there is one slot per stat name.
				if (actor.TryGetMember("@param_plus", out RbArray stats) && stats.Length == RpgStats.Names.Length)
				{
					for (var i = 0; i < RpgStats.Names.Length; i++)
					{
						if (stats[i] is RbInteger stat)
						{
							values.Add(new RbIntegerProxy($"Bonus {RpgStats.Names[i]}", group, stat));
						}
					}
				}
			}

			foreach (RbIntegerProxy value in values)
			{
				patches.Add(value.ProxiedValue);
			}

			return values;
		}

		public static IReadOnlyList<IGameValue<int>> GetItems(object[] graph, ICollection<IPatchableRbValue> patches, string[] itemNames, string[] weaponNames, string[] armorNames)
		{
			var party = Find(graph, "Game_Party");
			var items = GetItems(party, new GameValueGrouping("Items"), itemNames, "@items");
			var weapons = GetItems(party, new GameValueGrouping("Weapons"), weaponNames, "@weapons");
			var armors = GetItems(party, new GameValueGrouping("Armors"), armorNames, "@armors");

			var retval = new List<IGameValue<int>>();
			foreach (var patchableItems in new[] { items, weapons, armors })
			{
				patches.Add(patchableItems);
				retval.AddRange(patchableItems.Items.GetModel(0));
			}

			return retval;
		}

		public static IReadOnlyList<IGameValue<bool>> GetSwitches(object[] graph, ICollection<IPatchableRbValue> patches, params string[] switchNames)
		{
			var switchArray = (RbArray)Find(graph, "Game_Switches")["@data"];
			object[] switchData = switchArray.Value;
			// Create may hand back a longer array; Save writes the one the switches edit.
			var switches = RpgSwitches.Create(ref switchData, 0, switchNames);
			switchArray.Value = switchData;
			patches.Add(switchArray);

			return switches;
		}

		public static IReadOnlyList<IGameValue<int>> GetVariables(object[] graph, ICollection<IPatchableRbValue> patches, params string[] variableNames)
		{
			var variableData = (RbArray)Find(graph, "Game_Variables")["@data"];
			var variables = new List<IGameValue<int>>();

			// Slot i is variable i. Unnamed slots and slots that hold no integer get no value.
			for (int i = 0; i < variableNames.Length && i < variableData.Length; i++)
			{
				if (!string.IsNullOrEmpty(variableNames[i]) && variableData[i] is RbInteger variable)
				{
					variables.Add(new RbIntegerProxy($"{i}: {variableNames[i]}", variable));
					patches.Add(variable);
				}
			}

			return variables;
		}

		/// <summary>
		/// Reads the @name of each element of a data file's array; position i is id i.
		/// </summary>
		public static string[] GetItemNames(object data)
		{
			return ((RbArray)data).Value
				.Select(item => item is RbObject rbObject && rbObject.TryGetString("@name", out string name) ? name : null)
				.ToArray();
		}

		/// <summary>
		/// Reads the names in a member of RPG::System, such as @switches.
		/// </summary>
		public static string[] GetVariableNames(object system, string member)
		{
			return ((RbArray)((RbObject)system)[member]).Value
				.Select(name => name is byte[] bytes ? Encoding.Utf8.GetString(bytes) : null)
				.ToArray();
		}

		/// <summary>
		/// A VX save holds each game object as a dump of its own; a VX Ace save holds them as the
		/// values of its contents hash.
		/// </summary>
		private static RbObject Find(object[] graph, string className)
		{
			return graph
				.SelectMany(entry => entry is KeyValuePair<object, object>[] hash ? hash.Select(kv => kv.Value) : new[] { entry })
				.OfType<RbObject>()
				.First(rbObject => rbObject.ClassName == className);
		}

		private static PatchableItems GetItems(RbObject party, GameValueGrouping group, string[] itemNames, string member)
		{
			// Ids and counts are read as plain integers, and Save rewrites the whole hash.
			var hash = (KeyValuePair<object, object>[])party[member];
			var items = RpgItems.Create(hash.Select(kv => new KeyValuePair<object, object>(((RbInteger)kv.Key).Value, ((RbInteger)kv.Value).Value)), group, itemNames);

			return new PatchableItems(party.GetMemberOffset(member), items);
		}
	}
}
