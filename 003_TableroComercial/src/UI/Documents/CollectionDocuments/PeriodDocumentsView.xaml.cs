using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Documents.CollectionDocuments;

public partial class PeriodDocumentsView
{
    private readonly List<string> _relativeSpaceColumns = 
    [
        "PRODUCTO", "NOTA"
    ];

    private void Dgv_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
    {
        new UtilitiesActionsForEvents().DGV_TargetUpdate_Space((DataGrid)sender, _relativeSpaceColumns);
    }
}
