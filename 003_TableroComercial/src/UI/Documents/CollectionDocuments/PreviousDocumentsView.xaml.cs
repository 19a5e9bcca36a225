using System.Collections.Generic;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Documents.CollectionDocuments
{
    /// <summary>
    /// Interaction logic for PreviousDocumentsView.xaml
    /// </summary>
    public partial class PreviousDocumentsView
    {
        private readonly List<string> _relativeSpaceColumns;

        private void Dgv_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            new UtilitiesActionsForEvents().DGV_TargetUpdate_Space(
                (System.Windows.Controls.DataGrid) sender,
                _relativeSpaceColumns);
        }
    }
}
