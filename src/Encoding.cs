using System.Text;

namespace RpgMakerSaveEdit
{
    /// <summary>
    /// This name hides System.Text.Encoding, so the full name is written out.
    /// </summary>
    public static class Encoding
    {
        /// <summary>
        /// Emits no byte order mark, and invalid bytes become replacement characters instead of
        /// throwing.
        /// </summary>
        public static System.Text.Encoding Utf8 { get; } = new UTF8Encoding(false, false);

        public static System.Text.Encoding Ascii { get; } = new ASCIIEncoding();
    }
}
