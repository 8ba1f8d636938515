/*
 * Wraps one file path as an IFile. The path is made absolute once in the constructor, so Directory
 * can name the containing folder even when a relative path was passed in.
 */
using System.IO;

namespace RpgMakerSaveEdit.FileSystem
{
    /// <summary>
    /// A file on disk.
    /// </summary>
    public class FileAdapter : IFile
    {
        public FileAdapter(string path)
        {
            FullPath = Path.GetFullPath(path);
        }

        public string Name => Path.GetFileName(FullPath);

        public string Extension => Path.GetExtension(FullPath);

        public IDirectory Directory => new DirectoryAdapter(Path.GetDirectoryName(FullPath));

        private string FullPath { get; }

        public Stream OpenRead()
        {
            return File.OpenRead(FullPath);
        }

        /// <summary>
        /// FileMode.Open fails on a missing file instead of creating one. The caller owns the
        /// returned stream and must dispose it.
        /// </summary>
        public Stream OpenReadWrite()
        {
            return File.Open(FullPath, FileMode.Open, FileAccess.ReadWrite);
        }
    }
}
