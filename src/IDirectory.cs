namespace RpgMakerSaveEdit
{
    public interface IDirectory
    {
        string Name { get; }

        /// <summary>
        /// The parent directory.
        /// </summary>
        IDirectory Directory { get; }

        /// <summary>
        /// Returns null when there is no file at the relative path.
        /// </summary>
        IFile GetFile(string path);
    }
}
