using System;
using System.IO;
using RpgMakerSaveEdit.FileSystem;

namespace RpgMakerSaveEdit.Tests
{
    /// <summary>
    /// Copies a game from Data\ to a new folder, so that a test may change it.
    /// </summary>
    internal static class TestGames
    {
        public static string Copy(string game)
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", game);
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), game);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = target + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        public static SavedGame Open(string path)
        {
            return SavedGame.Create(new FileAdapter(path));
        }
    }
}
