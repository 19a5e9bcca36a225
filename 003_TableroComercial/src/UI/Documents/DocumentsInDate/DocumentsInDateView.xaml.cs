using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Documents.DocumentsInDate
{
    public partial class DocumentsInDateView : Window
    {
        /*INSTANCE OF THE METHODS GLOBALS*/
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();

        /*LIST OF QUALIFIED COLUMNS FOR THE RELATIVE WIDTH*/
        private readonly List<string> listColumnsWidthRelative = new List<string>
        {
            "NameCustumer",
            "NameAgent"
        };

        public DocumentsInDateView()
        {
            InitializeComponent();

            // Runs after InitializeComponent so that Dgv already exists; cost, utility and margin
            // columns are hidden by permission.
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string> {"AmountCost", "Utility", "Margin"});

        }

        /// <summary>
        /// Documents of a day or month of the sales/cost/utility chart; the rows
        /// are exported to Excel only when permission_Excel is set.
        /// </summary>
        internal DocumentsInDateView(Window owner, bool permission_Excel, FilterReport filter) : this()
        {
            this.TryToAssignOwner(owner);
            DataContext = new DocumentsViewModel(filter, permission_Excel);
        }

        /*QUALIFY THE COLUMNS OF THE DATAGRID TO APPLY THE RELATIVE WIDTH */
        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // The cast relies on this handler being attached only to a DataGrid, as the XAML does
            // for Dgv; the columns in listColumnsWidthRelative take the remaining width.
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }
}
