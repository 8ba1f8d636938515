using System.IO;

namespace RpgMakerSaveEdit.Vx
{
	/// <summary>
	/// An RPG Maker VX Ace save: a header hash, then the contents hash. Its data files are read
	/// from Game.rgss3a when the save's folder holds one, else from Data\*.rvdata2 there.
	/// </summary>
	public class VxAceSavedGame : VxSavedGame
	{
		private VxAceSavedGame(IFile file, Stream stream, object[] graph)
			: base(file, stream, graph)
		{
		}

		protected override string DataExtension => ".rvdata2";

		/// <summary>
		/// The read-write stream stays open for Save.
		/// </summary>
		public static new VxAceSavedGame Create(IFile file)
		{
			var stream = file.OpenReadWrite();
			try
			{
				return new VxAceSavedGame(file, stream, VxAceMapper.SkipHeader(ReadFile(stream)));
			}
			catch
			{
				stream.Dispose();
				throw;
			}
		}

		protected override IDirectory GetDataDirectory()
		{
			IFile archive = this.File.Directory.GetFile("Game.rgss3a");
			return archive != null ? new VxAceArchive(archive) : base.GetDataDirectory();
		}
	}
}
