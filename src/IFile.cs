using System.IO;

namespace RpgMakerSaveEdit
{
    public interface IFile
    {
        string Name { get; }

        /// <summary>
        /// Includes the leading dot, as in ".rpgsave".
        /// </summary>
        string Extension { get; }

        IDirectory Directory { get; }

        Stream OpenRead();

        Stream OpenReadWrite();
    }
}
