/*
 * Bundles the export button and its text block so progress can be shown on them.
 */
using System.Windows.Controls;

namespace RenvoFen.Model
{
    public class ExportProgressArgs
    {
        public Button ExportButton { get; set; }
        public TextBlock ExportButtonTextBlock { get; set; }
    }
}
