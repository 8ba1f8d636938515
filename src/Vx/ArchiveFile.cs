/*
 * Wraps an in-memory byte array, such as a decrypted archive entry, as a read-only file. Only
 * OpenRead is supported, and each call returns a new non-writable stream over the same array.
 */
using System.IO;

namespace RpgMakerSaveEdit.Vx
{
	public class ArchiveFile : IFile
	{
		public ArchiveFile(byte[] contents)
		{
			this.Contents = contents;
		}

		public byte[] Contents { get; }

		public string Name
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}

		public string Extension
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}

		public IDirectory Directory
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}

		public Stream OpenRead()
		{
			return new MemoryStream(this.Contents, false);
		}

		public Stream OpenReadWrite()
		{
			throw new System.NotSupportedException();
		}
	}
}
