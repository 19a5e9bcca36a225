/*
 * Builds a grid control that, once its XAML components exist, hands the AmountCost, Utility and
 * Margin column names to a permission-based column helper. On every binding target update, it
 * passes the grid and a list holding only the Name column to a spacing helper.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;

using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Utility.ProductProfit.Dgv
{
    public partial class DgvProductProfitView : UserControl
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        private readonly List<string> listColumnsWidthRelative = new List<string>
        {
            nameof(View.Name)
        };

        public DgvProductProfitView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because Dgv is only created by the XAML
            // loading.
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string> { nameof(View.AmountCost), nameof(View.Utility), nameof(View.Margin) });
        }

        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }
}
