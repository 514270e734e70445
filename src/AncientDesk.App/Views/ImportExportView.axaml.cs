/*
 * Avalonia user control whose code-behind only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace AncientDesk.App.Views
{
    public partial class ImportExportView : UserControl
    {
        public ImportExportView()
        {
            // Named child controls exist only after this call.
            InitializeComponent();
        }
    }
}
