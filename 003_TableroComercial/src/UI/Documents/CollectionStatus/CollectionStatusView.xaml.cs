using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain.Filter;

namespace Tablero_Comercial.UI.Documents.CollectionStatus
{
    /// <summary>
    /// Lógica de interacción para CollectionStatusView.xaml
    /// </summary>
    public partial class CollectionStatusView : Window
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();

        /// <summary>
        /// "GlobalInterest" must match a column name in the grid to be handled by
        /// DGV_TargetUpdate_Space.
        /// </summary>
        private readonly List<string> listColumnsWidthRelative = new List<string>
        {
           "GlobalInterest"
        };

        /// <summary>
        /// Documents of one segment of the collection-status chart (the due dates of the filter);
        /// they are exported to Excel only when permission_Excel is set.
        /// </summary>
        internal CollectionStatusView(Window owner, FilterCollectionIndicator filter, bool permission_Excel)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
            DataContext = new CollectionStatusViewModel(filter, permission_Excel);
        }

        /// <summary>
        /// Resizes on every binding update of the grid; the sender cast assumes the handler is
        /// wired only to a DataGrid.
        /// </summary>
        private void Dgv_OnTargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }
}
