/*
 * Reads Ruby Marshal data into a loose graph of RbObject, RbArray, RbInteger, byte arrays and
 * key/value arrays. Byte offsets are recorded for integers, arrays and object members. Several
 * other types are parsed only to advance the stream and come back as null or 0. RbWriter.Patch
 * copies the original stream unchanged and uses those offsets to splice newly encoded integers,
 * boolean arrays and item hashes over the spans of edited values. RbReader keeps one symbol table
 * per root dump, because ';' references index symbols read earlier in that same dump.
 */
using System.Linq;

namespace RpgMakerSaveEdit.Vx
{
	public class RbArray : RbValue<object[]>
	{
		public RbArray(object[] value, long startPosition, long endPosition)
			: base(startPosition, endPosition)
		{
			this.Value = value;
		}

		public object this[int index] => this.Value[index];

		public int Length => this.Value.Length;
	}

	public class RbInteger : RbValue<int>
	{
		public RbInteger(int value, long startPosition, long endPosition)
			: base(startPosition, endPosition)
		{
			this.Value = value;
		}

		public override string ToString()
		{
			return this.Value.ToString();
		}
	}

	/// <summary>
	/// Exposes an RbInteger as an editable game value. Setting Value changes the shared RbInteger,
	/// whose recorded span RbWriter later overwrites.
	/// </summary>
	public class RbIntegerProxy : IGameValue<int>
	{
		public RbIntegerProxy(string name, RbInteger proxiedValue)
		{
			this.Name = name;
			this.ProxiedValue = proxiedValue;
		}

		public RbIntegerProxy(string name, GameValueGrouping group, RbInteger proxiedValue)
		{
			this.Name = name;
			this.Group = group;
			this.ProxiedValue = proxiedValue;
		}

		public string Name { get; }

		public GameValueGrouping Group { get; set; }

		public int Value
		{
			get
			{
				return this.ProxiedValue.Value;
			}
			set
			{
				this.ProxiedValue.Value = value;
			}
		}

		internal RbInteger ProxiedValue { get; }
	}

	public class RbObject : System.Collections.IEnumerable
	{
		public RbObject(string className)
		{
			this.ClassName = className;
		}

		public string ClassName { get; }

		public object this[string key]
		{
			get { return this.Members[key]; }
		}

		/// <summary>
		/// Keys are compared ordinally. Add throws on a duplicate member name because both
		/// dictionaries use Add.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, object> Members { get; }
			= new System.Collections.Generic.Dictionary<string, object>(System.StringComparer.Ordinal);

		private System.Collections.Generic.Dictionary<string, Offset> Offsets { get; }
			= new System.Collections.Generic.Dictionary<string, Offset>(System.StringComparer.Ordinal);

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public override string ToString()
		{
			return this.ClassName;
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this.Members.Values.GetEnumerator();
		}

		public bool TryGetMember<T>(string key, out T value)
		{
			return this.Members.TryGetValueOfType(key, out value);
		}

		/// <summary>
		/// RbReader keeps strings as raw bytes, and this method decodes them as UTF-8. An empty
		/// string reports false even though the member exists.
		/// </summary>
		public bool TryGetString(string member, out string str)
		{
			byte[] bytes;
			if(!this.TryGetMember(member, out bytes))
			{
				str = null;
				return false;
			}

			str = Encoding.Utf8.GetString(bytes);
			return !string.IsNullOrEmpty(str);
		}

		public Offset GetMemberOffset(string key)
		{
			return this.Offsets[key];
		}

		public void Add(string key, object value, Offset offset)
		{
			// The value and its offset share a key, so GetMemberOffset can later find where this
			// member's value was read.
			this.Members.Add(key, value);
			this.Offsets.Add(key, offset);
		}
	}

	public class RbPrimitiveReader
	{
		public RbPrimitiveReader(System.IO.Stream stream)
		{
			this.Stream = stream;
		}

		public bool AtEof => this.Stream.Position == this.Stream.Length;

		public long Position => this.Stream.Position;

		private System.IO.Stream Stream { get; }

		/// <summary>
		/// Decodes Marshal's packed integer. A first byte of 0 is zero. A byte above 4 gives the
		/// byte minus 5 (6 is 1, 127 is 122), and a byte below -4 gives the byte plus 5 (-6 is -1).
		/// Otherwise 1..4 means that many little-endian bytes of a positive number, and -1..-4 that
		/// many bytes of a negative one. Example: 01 C8 gives 200, and FF 38 gives -200.
		/// </summary>
		public int ReadInteger()
		{
			var type = (sbyte)this.ReadByte();
			if (type == 0)
			{
				return 0;
			}
			if (type > 4)
			{
				return type - 5;
			}
			if (type < -4)
			{
				return type + 5;
			}

			// Long...
			int length = type > 0 ? type : -type;
			// For negatives shorter than four bytes, the bits above the read bytes are preset to
			// ones so the result is sign-extended. Length 4 is excluded because C# takes int shift
			// counts mod 32, so -1 << 32 would stay -1.
			var data = type > 0 || length >= 4 ? 0 : -1 << (length * 8);
			for (var i = 0; i < length; i++)
			{
				data |= this.ReadByte() << (i * 8);
			}
			return data;
		}

		public byte ReadByte()
		{
			var bytes = new byte[1];
			// Running out of data throws rather than returning a sentinel byte.
			if (this.Stream.Read(bytes, 0, 1) == 0)
			{
				throw new System.IO.EndOfStreamException("Unexpected end of stream.");
			}

			return bytes[0];
		}

		public byte[] ReadBytes(int count)
		{
			return this.Stream.ReadBytes(count);
		}

		public void Skip(int count)
		{
			// Moves the position without reading or checking bounds.
			this.Stream.Position += count;
		}
	}

	public class RbReader
	{
		public RbReader(System.IO.Stream stream)
		{
			this.Reader = new RbPrimitiveReader(stream);
		}

		public RbPrimitiveReader Reader { get; }

		public object[] ReadFile()
		{
			var entries = new System.Collections.Generic.List<object>();
			// A file can hold several dumps back to back, and each is read until end of stream.
			// Symbols are cleared between dumps because a ';' reference only indexes symbols from
			// its own dump.
			while (!this.Reader.AtEof)
			{
				entries.Add(this.ReadRoot());
				this.Symbols.Clear();
			}

			return entries.ToArray();
		}

		private System.Collections.Generic.List<string> Symbols { get; } = new System.Collections.Generic.List<string>();

		private object ReadRoot()
		{
			var code = this.Reader.ReadBytes(2);
			// Each dump must open with the bytes 04 08; anything else throws.
			if (code[0] != 0x04 || code[1] != 0x08)
			{
				throw new System.Exception("Unsupported file format.");
			}

			return this.ReadEntry();
		}

		private object ReadEntry()
		{
			var code = (char)this.Reader.ReadByte();

			switch (code)
			{
				case 'o': // Object
					return this.ReadObject();

				case 'C': // User-defined subclass of String, Regexp, Array, or Hash
				case 'e': // Module extended
					return this.ReadExtendedObject();

				case 'u': // “Marshal data”—dump of an arbitrary object
					return this.ReadDumpedObject();

				case 'U': // Object with custom serialization
					return this.ReadCustomSerializedObject();

				case 'I': // Instance variable wrapper
					return this.ReadIVar();

				case 'c':
				case 'm':
					return this.ReadClassReference();

				// Primitives...
				case '[': // Array
					return this.ReadArray();

				case '{': // Hash
					return this.ReadHash();

				case '}': // Hash with default value
					return this.ReadHashDef();

				case ':':
					return this.ReadSymbol();

				case ';':
					return this.ReadRecycledSymbol();

				case '"':
					return this.ReadString();

				case 'i':
					return this.ReadInteger();

				case 'l':
					return this.ReadBigNum();

				case 'f':
					return this.ReadFloat();

				case '@':
					return this.ReadPointer();

				case 'T':
					return true;
				case 'F':
					return false;

				case '0':
					return null;

				default:
					throw new System.NotSupportedException($"Can not handle {code} type.");
			}
		}

		private object ReadInteger()
		{
			// The start is backed up over the 'i' byte already read, so a patch replaces both the
			// type byte and the payload. That is why RbWriter writes 'i' again.
			long start = this.Reader.Position - 1;
			int value = this.Reader.ReadInteger();
			long end = this.Reader.Position;
			return new RbInteger(value, start, end);
		}

		private object ReadBigNum()
		{
			// A bignum is skipped and read as null: a sign byte, then a count of 16-bit words,
			// then count*2 bytes.
			this.Reader.ReadByte(); // sign byte. 0 = Positive, 1 = Negative
			int words = this.Reader.ReadInteger(); // 2 bytes per word

			this.Reader.Skip(words * 2);

			return null;
		}

		private object ReadFloat()
		{
			// A float is stored as a length-prefixed string. The text is skipped and the value
			// comes back as 0.
			int length = this.Reader.ReadInteger();
			this.Reader.Skip(length);

			return 0;
		}

		private byte[] ReadString()
		{
			// Strings come back as raw bytes, and callers decode them; RbObject.TryGetString uses
			// UTF-8.
			int length = this.Reader.ReadInteger();
			return this.Reader.ReadBytes(length);
		}

		private RbObject ReadObject()
		{
			// An object is read as a class symbol, a member count, then name/value pairs. Each
			// member's offset spans only its value, starting at the value's type byte.
			var graph = new RbObject(this.ReadFullSymbol());

			int variableCount = this.Reader.ReadInteger();
			for (int i = 0; i < variableCount; i++)
			{
				string key = this.ReadFullSymbol();

				long startPosition = this.Reader.Position;
				object value = this.ReadEntry();
				long endPosition = this.Reader.Position;

				graph.Add(key, value, new Offset(startPosition, endPosition));
			}

			return graph;
		}

		private object ReadExtendedObject()
		{
			this.ReadFullSymbol();
			return this.ReadEntry();
		}

		private object ReadIVar()
		{
			// Instance variables attached to the wrapped value are read and discarded; only the
			// wrapped value is returned.
			object value = this.ReadEntry();
			int variableCount = this.Reader.ReadInteger();
			for (int i = 0; i < variableCount; i++)
			{
				this.ReadEntry(); // Name
				this.ReadEntry(); // Value
			}
			return value;
		}

		private object ReadDumpedObject()
		{
			this.ReadFullSymbol(); // Class

			// Followed by…
			// self-defined serialization, unmarshaled with load
			int length = this.Reader.ReadInteger();
			this.Reader.Skip(length);

			return null;
		}

		private object ReadUClass()
		{
			this.ReadFullSymbol(); // Type

			// Followed by…
			return this.ReadEntry();
		}

		private object ReadCustomSerializedObject()
		{
			// The custom-serialized payload is parsed only to move the stream past it, and the
			// result is null.
			this.ReadFullSymbol(); // Class

			// Followed by…
			this.ReadEntry();
			return null;
		}

		private RbArray ReadArray()
		{
			// The start is backed up over the '[' byte, so a patch rewrites the whole array
			// including its type byte.
			long startPosition = this.Reader.Position - 1;

			int count = this.Reader.ReadInteger();

			object[] values = new object[count];
			for (var i = 0; i < count; i++)
			{
				values[i] = this.ReadEntry();
			}

			long endPosition = this.Reader.Position;

			return new RbArray(values, startPosition, endPosition);
		}

		private System.Collections.Generic.KeyValuePair<object, object>[] ReadHash()
		{
			// A hash is kept as an ordered key/value array rather than a dictionary, so duplicate
			// keys are kept as they are. Unlike arrays, no offsets are recorded.
			int length = this.Reader.ReadInteger();
			var data = new System.Collections.Generic.KeyValuePair<object, object>[length];
			for (var i = 0; i < length; i++)
			{
				object key = this.ReadEntry();
				object value = this.ReadEntry();
				data[i] = new System.Collections.Generic.KeyValuePair<object, object>(key, value);
			}

			return data;
		}

		private System.Collections.Generic.KeyValuePair<object, object>[] ReadHashDef()
		{
			System.Collections.Generic.KeyValuePair<object, object>[] hash = this.ReadHash(); // Hash
			// The default value is read only to move the stream past it.
			this.ReadEntry();

			return hash;
		}

		private string ReadFullSymbol()
		{
			// Used where the format requires a symbol, such as class and member names. Both a new
			// symbol and a back-reference are accepted.
			char code = (char)this.Reader.ReadByte();

			switch (code)
			{
				case ':':
					return this.ReadSymbol();
				case ';':
					return this.ReadRecycledSymbol();
				default:
					throw new System.Exception("Expected a symbol.");
			}
		}

		private string ReadSymbol()
		{
			int length = this.Reader.ReadInteger();
			var chars = this.Reader.ReadBytes(length);
			var symbol = Encoding.Utf8.GetString(chars);
			// Each new symbol is appended, so a later ';' with index n returns the n-th symbol
			// read in this dump, counting from 0.
			this.Symbols.Add(symbol);

			return symbol;
		}

		private string ReadRecycledSymbol()
		{
			int index = this.Reader.ReadInteger();
			return this.Symbols[index];
		}

		private string ReadClassReference()
		{
			// Class and module references are skipped by their name length and read as null.
			int length = this.Reader.ReadInteger();
			this.Reader.Skip(length);
			return null;
		}

		private object ReadPointer()
		{
			// Object back-references are not resolved; the index is consumed and null is returned.
			this.Reader.ReadInteger();
			return null;
		}
	}

	/// <summary>
	/// Base for values that carry their byte span in the source stream. Value is settable so edits
	/// are held in memory until RbWriter patches them.
	/// </summary>
	public abstract class RbValue<TValue> : IPatchableRbValue
	{
		protected RbValue(long startPosition, long endPosition)
		{
			this.StartPosition = startPosition;
			this.EndPosition = endPosition;
		}

		public long StartPosition { get; }

		public long EndPosition { get; }

		public TValue Value { get; set; }
	}

	public class RbWriter
	{
		/// <summary>
		/// Copies the source into a new buffer, replacing each value's span from StartPosition up
		/// to EndPosition with a fresh encoding. Values are processed in start order, and one that
		/// starts before the current read position throws InvalidOperationException. Example: with
		/// spans 10..13 and 40..45, bytes 0..9 are copied, the first value is written, reading
		/// jumps to 13, and 13..39 are copied. Then the second value is written, reading jumps to
		/// 45, and the rest is copied.
		/// </summary>
		public static byte[] Patch(System.IO.Stream sourceStream, params IPatchableRbValue[] values)
		{
			sourceStream.Position = 0;
			using (var result = new System.IO.MemoryStream())
			{
				foreach(var value in values.OrderBy(v => v.StartPosition))
				{
					if(value.StartPosition < sourceStream.Position
						|| value.EndPosition < sourceStream.Position)
					{
						throw new System.InvalidOperationException();
					}

					// Write until the next value.
					CopyToPosition(sourceStream, value.StartPosition, result);

					// Write the new value
					WriteValue(result, value);

					// Completely overwrite the original value.
					sourceStream.Position = value.EndPosition;
				}

				// Write rest of data
				CopyToPosition(sourceStream, sourceStream.Length, result);

				return result.ToArray();
			}
		}

		private static void WriteValue(System.IO.Stream targetStream, IPatchableRbValue value)
		{
			// Writes the 'i' type byte first, because RbInteger spans start at that byte.
			void WriteInteger(int integer)
			{
				targetStream.WriteByte((byte)'i');
				WriteLong(integer);
			}

			// Writes a signed length byte and up to four little-endian bytes, as an integer
			// follows its 'i' and a count follows its '[' or '{'. Only zero uses the one-byte
			// form. Example: 200 gives 01 C8, and -200 gives FF 38.
			void WriteLong(int integer)
			{
				if(integer == 0)
				{
					targetStream.WriteByte(0);
					return;
				}

				int left = integer;
				var buffer = new byte[5];

				int i = 1;
				// The loop stops at the first byte after which the remaining value is all zeros or
				// all ones, so i ends as the byte count written after the length byte.
				for(; i <= 4; i += 1)
				{
					buffer[i] = (byte)(left & 0xFF);
					left >>= 8;

					if(left == 0)
					{
						// The rest of the bytes are set to 0 for this number. We don't need
						// to write any extra bytes.
						buffer[0] = (byte)i;
						break;
					}

					if(left == -1)
					{
						// The rest of the bytes are set to 0xFF for this number. No need to
						// write extra bytes to serialize a big negative number.
						buffer[0] = (byte)-i;
						break;
					}
				}

				targetStream.Write(buffer, 0, i + 1);
			}

			// Each item is treated as bool?, so only arrays of booleans and nulls can be written.
			// The foreach cast throws on any other element type.
			void WriteArray(object[] values)
			{
				targetStream.WriteByte((byte)'[');
				WriteLong(values.Length);
				foreach(bool? item in values)
				{
					switch (item)
					{
						case null:
							targetStream.WriteByte((byte)'0');
							break;
						case true:
							targetStream.WriteByte((byte)'T');
							break;
						case false:
							targetStream.WriteByte((byte)'F');
							break;
					}
				}
			}

			// Writes a new hash of item id to count pairs taken from the RpgItems export. It
			// replaces the hash span recorded when the items were read.
			void WriteItems(PatchableItems items)
			{
				var pairs = items.Items.Export().ToArray();
				targetStream.WriteByte((byte)'{');
				WriteLong(pairs.Length);
				foreach (var pair in pairs)
				{
					WriteInteger(pair.Key);
					WriteInteger(pair.Value);
				}
			}

			switch (value)
			{
				case RbInteger rbi:
					WriteInteger(rbi.Value);
					break;
				case RbArray rba:
					WriteArray(rba.Value);
					break;
				case PatchableItems pi:
					WriteItems(pi);
					break;
			}
		}

		private static void CopyToPosition(System.IO.Stream sourceStream, long position, System.IO.Stream targetStream)
		{
			// The int cast limits a single copied gap to int range. When the target is at or
			// behind the current position, nothing is copied.
			var unwrittenBytes = (int)(position - sourceStream.Position);
			if (unwrittenBytes > 0)
			{
				var bytes = sourceStream.ReadBytes(unwrittenBytes);
				targetStream.Write(bytes, 0, unwrittenBytes);
			}
		}
	}
}
