/*
 * Wraps a folder path as an IDirectory. The path is stored as given, and each member derives its
 * answer from that string on every call, so only GetFile touches the disk.
 */
using System.IO;

namespace RpgMakerSaveEdit.FileSystem
{
    /// <summary>
    /// A folder on disk.
    /// </summary>
    public class DirectoryAdapter : IDirectory
    {
        public DirectoryAdapter(string path)
        {
            FullPath = path;
        }

        public string Name => Path.GetFileName(FullPath);

        /// <summary>
        /// Null at the root.
        /// </summary>
        public IDirectory Directory
        {
            get
            {
                var parent = Path.GetDirectoryName(FullPath);
                return parent == null ? null : new DirectoryAdapter(parent);
            }
        }

        private string FullPath { get; }

        public IFile GetFile(string path)
        {
            // A relative path such as Data\Items.rvdata2 is resolved under this folder. A missing
            // file gives null rather than an exception.
            var filePath = Path.Combine(FullPath, path);
            return File.Exists(filePath) ? new FileAdapter(filePath) : null;
        }
    }
}
