using System.Collections.Generic;
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.UI.Documents.CollectionDocuments
{
    /// <summary>
    /// Interaction logic for PreviousDocumentsView.xaml
    /// </summary>
    public partial class PreviousDocumentsView
    {
        private readonly List<string> _relativeSpaceColumns = new List<string> { "NameCustomer" };

        /// <summary>
        /// Documents of earlier periods paid during the period of the filter, opened from the
        /// previous-periods bar of the collection-of-the-period chart; they are exported to Excel
        /// only when permission_Excel is set.
        /// </summary>
        internal PreviousDocumentsView(Window owner, FilterCollectionIndicator filter, bool permission_Excel)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
            DataContext = new PreviousDocumentsViewModel(filter, permission_Excel);
        }

        private void Dgv_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            new UtilitiesActionsForEvents().DGV_TargetUpdate_Space(
                (System.Windows.Controls.DataGrid) sender,
                _relativeSpaceColumns);
        }
    }
}
