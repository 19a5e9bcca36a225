using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.UI.Documents.CollectionDocuments;

public partial class PeriodDocumentsView
{
    private readonly List<string> _relativeSpaceColumns = 
    [
        "PRODUCTO", "NOTA"
    ];

    /// <summary>
    /// Documents due in the period of the filter, opened from a bar of the collection-of-the-period
    /// chart; they are exported to Excel only when permission_Excel is set.
    /// </summary>
    internal PeriodDocumentsView(Window owner, FilterCollectionIndicator filter, bool permission_Excel)
    {
        this.TryToAssignOwner(owner);
        InitializeComponent();
        DataContext = new PeriodDocumentsViewModel(filter, permission_Excel);
    }

    private void Dgv_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
    {
        new UtilitiesActionsForEvents().DGV_TargetUpdate_Space((DataGrid)sender, _relativeSpaceColumns);
    }
}
