using System.Windows.Controls;

namespace RpgMakerSaveEdit
{
    internal static class WpfExtensions
    {
        /// <summary>
        /// Used before saving so that a cell still being edited reaches its proxy.
        /// </summary>
        public static void ForceCommitEdit(this DataGrid dataGrid)
        {
            // First signal ends edit.
            dataGrid.CommitEdit();
            // Need second signal to commit change.
            dataGrid.CommitEdit();
        }
    }
}
