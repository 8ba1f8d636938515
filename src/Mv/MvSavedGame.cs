/*
 * Loads an MV save into an untyped graph and writes the same graph back on save; the save is
 * Base64 LZString-compressed JSON text. The read-write stream opened in Create is handed to the
 * base class and reused by Save, which truncates and rewrites it. Variable and item names come
 * from the game's data JSON files. Those files are found by climbing from the save's folder past
 * folders named "save" and "www". GetItems and GetVariables replace parts of the graph, and a
 * serializer converter turns RpgItems back into dictionaries when writing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace RpgMakerSaveEdit.Mv
{
	public class MvSavedGame : SavedGame
	{
		public MvSavedGame(IFile file, Stream stream, object graph, IEnumerable<IGameValue<int>> mappings)
			: base(file, stream)
		{
			this.Graph = graph;
			this.Values = mappings.ToList();
		}

		public override IReadOnlyList<IGameValue<int>> Values { get; }

		public override bool CanEditVariables
		{
			get
			{
				return this.GetRpgSystem() != null;
			}
		}

		private object Graph { get; }

		public static new MvSavedGame Create(IFile file)
		{
			// The stream is disposed only on failure, because on success Save writes back through
			// it.
			var stream = file.OpenReadWrite();
			try
			{
				object graph = ReadSaveFile(stream);
				List<IGameValue<int>> mappings = MvMapper.GetMappings(graph);

				return new MvSavedGame(file, stream, graph, mappings);
			}
			catch
			{
				// A save that can't be read gives no game to dispose the stream.
				stream.Dispose();
				throw;
			}
		}

		public override void Save()
		{
			Write(this.Stream, this.Graph);
		}

		public override GameVariables GetVariables()
		{
			// GetRpgSystem is null when System.json isn't found, so CanEditVariables must be true
			// before calling this.
			object graph = ReadGameFile(this.GetRpgSystem());
			string[] switchNames = MvMapper.GetSwitchNames(graph);
			string[] variableNames = MvMapper.GetVariableNames(graph);

			// Names come from System.json, while the values and the write-back use the save graph.
			var switches = MvMapper.GetSwitches(this.Graph, switchNames);
			var variables = MvMapper.GetVariables(this.Graph, variableNames);

			return new GameVariables(switches, variables);
		}

		public override IReadOnlyList<IGameValue<int>> GetItems()
		{
			var gameDirectory = this.GetGameDirectory();

			// A missing data file yields an empty name list rather than an error.
			var items = GetItemNames(gameDirectory.GetFile("www\\data\\Items.json"));
			var weapons = GetItemNames(gameDirectory.GetFile("www\\data\\Weapons.json"));
			var armors = GetItemNames(gameDirectory.GetFile("www\\data\\Armors.json"));

			return MvMapper.GetItems(this.Graph, items, weapons, armors);
		}

		private static object ReadSaveFile(Stream file)
		{
			file.Position = 0;
			// leaveOpen is true so the kept stream outlives the reader and is still usable for
			// Save.
			using (var reader = new StreamReader(file, Encoding.Ascii, false, 4096, true))
			{
				string data = LZString.decompressFromBase64(reader.ReadToEnd());

				var serializer = new JavaScriptSerializer();
				return serializer.DeserializeObject(data);
			}
		}

		private static void Write(Stream file, object graph)
		{
			file.Position = 0;
			// Truncating first keeps a shorter new payload from leaving old bytes at the end of
			// the file.
			file.SetLength(0);
			using (var writer = new StreamWriter(file, Encoding.Ascii, 4096, true))
			{
				var serializer = new JavaScriptSerializer();
				// The converter is needed because GetItems puts RpgItems objects into the graph in
				// place of the original dictionaries.
				serializer.RegisterConverters(new[] { new GameItemsConverter() });

				string result = LZString.compressToBase64(serializer.Serialize(graph));
				writer.Write(result);
			}
		}

		private static object ReadGameFile(IFile file)
		{
			using (Stream stream = file.OpenRead())
			{
				using (var reader = new StreamReader(stream, Encoding.Utf8, false, 4096, true))
				{
					var json = reader.ReadToEnd();
					var serializer = new JavaScriptSerializer();
					return serializer.DeserializeObject(json);
				}
			}
		}

		private static string[] GetItemNames(IFile file)
		{
			if(file != null)
			{
				return MvMapper.GetItemNames(ReadGameFile(file) as object[]);
			}

			return new string[0];
		}

		private IFile GetRpgSystem()
		{
			return this.GetGameDirectory()?.GetFile(@"www\data\System.json");
		}

		private IDirectory GetGameDirectory()
		{
			// Climb up from save\file1.rpgsave
			return GetGameDirectory(this.File.Directory);
		}

		private IDirectory GetGameDirectory(IDirectory current)
		{
			// Each step up skips one folder named save or www, case-insensitively. Example:
			// Game\www\save\file1.rpgsave climbs past save and www and resolves to Game.
			if ("save".Equals(current.Name, System.StringComparison.OrdinalIgnoreCase))
			{
				return GetGameDirectory(current.Directory);
			}

			if ("www".Equals(current.Name, System.StringComparison.OrdinalIgnoreCase))
			{
				return GetGameDirectory(current.Directory);
			}

			return current;
		}

		private class GameItemsConverter : JavaScriptConverter
		{
			public override object Deserialize(IDictionary<string, object> dictionary, System.Type type, JavaScriptSerializer serializer)
			{
				throw new System.NotSupportedException();
			}

			public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
			{
				// Ids become string keys, so the output has the JSON object shape of the party's
				// original item lists.
				return ((RpgItems)obj).Export().ToDictionary(kv => kv.Key.ToString(), kv => (object)kv.Value);
			}

			public override IEnumerable<System.Type> SupportedTypes { get; } = new[]
			{
				typeof(RpgItems)
			};
		}
	}
}
