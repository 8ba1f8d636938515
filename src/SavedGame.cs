using System;
using System.Collections.Generic;
using System.IO;
using RpgMakerSaveEdit.Mv;
using RpgMakerSaveEdit.FileSystem;
using RpgMakerSaveEdit.Vx;

namespace RpgMakerSaveEdit
{
    public abstract class SavedGame : IDisposable
    {
        public IFile File { get; }

        public Stream Stream { get; }

        public abstract IReadOnlyList<IGameValue<int>> Values { get; }

        public abstract bool CanEditVariables { get; }

        public static SavedGame Create(IFile file)
        {
            // The extension is matched without regard to case. A null extension falls through to
            // the default case.
            var extension = file.Extension?.ToLowerInvariant();
            switch (extension)
            {
                case ".rpgsave":
                    return MvSavedGame.Create(file);

                case ".rvdata":
                    return VxSavedGame.Create(file);

                case ".rvdata2":
                    return VxAceSavedGame.Create(file);

                default:
                    // Only the three extensions listed above can be opened.
                    throw new NotSupportedException($"Can't edit files of type {extension}.");
            }
        }

        public abstract void Save();

        public abstract GameVariables GetVariables();

        public abstract IReadOnlyList<IGameValue<int>> GetItems();

        /// <summary>
        /// Disposes only the stream. The stream may be null.
        /// </summary>
        public void Dispose()
        {
            Stream?.Dispose();
        }

        /// <summary>
        /// The subclass supplies the stream, and this class takes ownership of it for Dispose.
        /// </summary>
        protected SavedGame(IFile file, Stream stream)
        {
            File = file;
            Stream = stream;
        }
    }
}
