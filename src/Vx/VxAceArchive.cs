/*
 * Finds and decrypts one named entry of an encrypted game archive, rescanning the archive's index
 * on every GetFile call. After an 8-byte header, a 32-bit seed is read and turned into the index
 * key as seed*9+3. Each index record's offset, size, entry key and name length are XORed with that
 * key. Name bytes are XORed with the key's four bytes in turn. A matching entry's data is
 * decrypted with CryptoUtil.XorBytes using the entry's own key.
 */
using System.IO;

namespace RpgMakerSaveEdit.Vx
{
	public class VxAceArchive : IDirectory
	{
		public VxAceArchive(IFile file)
		{
			this.File = file;
		}

		public string Name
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

		public IFile File { get; }

		/// <summary>
		/// Recomputed from the header at each GetFile call before any record is read.
		/// </summary>
		private int Key { get; set; }

		public IFile GetFile(string path)
		{
			using (Stream stream = File.OpenRead())
			{
				using (var reader = new BinaryReader(stream))
				{
					// Skip header...
					stream.Position += 8;

					this.Key = reader.ReadInt32();

					// Decode the encryption key
					this.Key *= 9;
					this.Key += 3;

					while (stream.Position < stream.Length)
					{
						int entryOffset = XorInt(reader.ReadInt32());
						// A decoded offset of zero ends the index and gives null, as does reaching
						// end of stream.
						if (entryOffset == 0)
						{
							// See end of file...
							return null;
						}

						int entrySize = XorInt(reader.ReadInt32());
						int entryKey = XorInt(reader.ReadInt32());

						string entryPath = this.ReadName(reader);
						if (string.Equals(entryPath, path, System.StringComparison.OrdinalIgnoreCase))
						{
							// Jumping to the data ends the scan, so leaving the index position
							// behind is harmless.
							stream.Position = entryOffset;
							byte[] data = reader.ReadBytes(entrySize);
							CryptoUtil.XorBytes(data, entryKey);

							return new ArchiveFile(data);
						}
					}
				}
			}

			return null;
		}

		private string ReadName(BinaryReader binaryReader)
		{
			int nameLength = XorInt(binaryReader.ReadInt32());
			byte[] data = binaryReader.ReadBytes(nameLength);

			this.XorString(data);

			return Encoding.Utf8.GetString(data);
		}

		private void XorString(byte[] bytes)
		{
			var localKeyBytes = System.BitConverter.GetBytes(this.Key);
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] ^= localKeyBytes[i % 4];
			}
		}

		private int XorInt(int value)
		{
			return value ^ Key;
		}
	}
}
