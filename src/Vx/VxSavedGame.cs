/*
 * Loads an RPG Maker VX save into a parsed graph, exposes its editable values, and writes edits
 * back by patching the original bytes. Create opens the file read-write and keeps that stream for
 * the object's life. The constructor maps gold, XP and bonuses at once, while GetItems and
 * GetVariables read the game's data files for names only when called. Each mapper call adds the
 * values it hands out to Patches, so Save writes only values obtained before it runs. The Ace
 * subclass reuses all of this, changing the data extension and where data files are found.
 */
using System.Collections.Generic;
using System.IO;

namespace RpgMakerSaveEdit.Vx
{
	/// <summary>
	/// An RPG Maker VX save: fourteen Marshal dumps in a row. Its data files sit in the save's
	/// folder as Data\*.rvdata.
	/// </summary>
	public class VxSavedGame : SavedGame
	{
		protected VxSavedGame(IFile file, Stream stream, object[] graph)
			: base(file, stream)
		{
			this.Graph = graph;
			this.Values = VxMapper.GetMappings(graph, this.Patches);
		}

		public override IReadOnlyList<IGameValue<int>> Values { get; }

		public override bool CanEditVariables
		{
			get
			{
				return this.GetDataFile("System") != null;
			}
		}

		protected virtual string DataExtension => ".rvdata";

		private object[] Graph { get; }

		/// <summary>
		/// Every value handed out, for Save to write.
		/// </summary>
		private List<IPatchableRbValue> Patches { get; } = new List<IPatchableRbValue>();

		public static new VxSavedGame Create(IFile file)
		{
			var stream = file.OpenReadWrite();
			try
			{
				return new VxSavedGame(file, stream, ReadFile(stream));
			}
			catch
			{
				// No object exists yet to own the stream when reading fails, so it is closed here
				// before the exception goes on.
				stream.Dispose();
				throw;
			}
		}

		public override void Save()
		{
			// Patch reads the original bytes from this same stream, so it must finish before
			// truncation. SetLength(0) drops any old tail when the patched file comes out shorter.
			byte[] bytes = RbWriter.Patch(this.Stream, this.Patches.ToArray());
			this.Stream.Position = 0;
			this.Stream.SetLength(0);
			this.Stream.Write(bytes, 0, bytes.Length);
			this.Stream.Flush();
		}

		public override GameVariables GetVariables()
		{
			// Index 0 takes the first dump in the System data file, whose @switches and @variables
			// members hold the names.
			object system = ReadFile(this.GetDataFile("System"))[0];
			var switches = VxMapper.GetSwitches(this.Graph, this.Patches, VxMapper.GetVariableNames(system, "@switches"));
			var variables = VxMapper.GetVariables(this.Graph, this.Patches, VxMapper.GetVariableNames(system, "@variables"));

			return new GameVariables(switches, variables);
		}

		public override IReadOnlyList<IGameValue<int>> GetItems()
		{
			return VxMapper.GetItems(this.Graph, this.Patches, this.GetItemNames("Items"), this.GetItemNames("Weapons"), this.GetItemNames("Armors"));
		}

		protected static object[] ReadFile(Stream stream)
		{
			// Rewinds first, so the whole file is read whatever position the stream is at.
			stream.Position = 0;
			return new RbReader(stream).ReadFile();
		}

		/// <summary>
		/// The folder that holds Data\.
		/// </summary>
		protected virtual IDirectory GetDataDirectory()
		{
			return this.File.Directory;
		}

		private static object[] ReadFile(IFile file)
		{
			using (Stream stream = file.OpenRead())
			{
				return ReadFile(stream);
			}
		}

		private string[] GetItemNames(string name)
		{
			IFile file = this.GetDataFile(name);
			return file != null ? VxMapper.GetItemNames(ReadFile(file)[0]) : new string[0];
		}

		private IFile GetDataFile(string name)
		{
			return this.GetDataDirectory().GetFile($"Data\\{name}{this.DataExtension}");
		}
	}
}
