using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace RpgMakerSaveEdit
{
    internal static class StreamExtensions
    {
        /// <summary>
        /// Stream.Read may return fewer bytes than asked for, so the loop keeps reading until count
        /// is reached.
        /// </summary>
        public static byte[] ReadBytes(this Stream stream, int count)
        {
            var bytes = new byte[count];
            int totalReadCount = 0;
            while (totalReadCount < count)
            {
                int readCount = stream.Read(bytes, totalReadCount, count - totalReadCount);
                // A zero-byte read means the stream has ended before count bytes arrived.
                if (readCount == 0)
                    throw new EndOfStreamException("Unexpected end of stream.");

                totalReadCount += readCount;
            }
            return bytes;
        }
    }
}
