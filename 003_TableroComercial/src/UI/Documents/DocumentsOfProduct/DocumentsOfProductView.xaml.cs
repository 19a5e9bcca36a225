/*
 * Shows a product's documents in a grid. The parameterless constructor builds the grid and passes
 * the cost, utility and margin columns to a permission-based hiding helper. The internal
 * constructor chains to it, assigns the owner and binds a DocumentsViewModel built from the filter
 * and the Excel flag. Whenever a binding updates the grid, column widths are recalculated.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Documents.DocumentsOfProduct
{
    public partial class DocumentsOfProductView : Window
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        /// <summary>
        /// Column names handed to the width helper on every grid target update.
        /// </summary>
        private readonly List<string> listColumnsWidthRelative = new List<string>
        {
            "NameCustumer",
            "NameAgent"
        };
        public DocumentsOfProductView()
        {
            InitializeComponent();
            // Because the internal constructor chains through this(), this runs before the
            // DataContext is set.
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string>
            {
                "AmountCost",
                "Utility",
                "Margin"
            });
        }

        /// <summary>
        /// Documents of one product of the top-products chart or of the profit per product grid;
        /// the rows are exported to Excel only when permission_Excel is set.
        /// </summary>
        internal DocumentsOfProductView(Window owner, bool permission_Excel, FilterReport filter) : this()
        {
            this.TryToAssignOwner(owner);
            DataContext = new DocumentsViewModel(filter, permission_Excel);
        }

        /// <summary>
        /// In WPF, TargetUpdated fires only for bindings marked NotifyOnTargetUpdated, so widths
        /// follow each new set of bound rows.
        /// </summary>
        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }
}
