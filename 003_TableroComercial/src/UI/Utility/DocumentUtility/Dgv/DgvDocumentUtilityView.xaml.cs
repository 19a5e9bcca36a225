/*
 * Hands the grid to a shared helper in two places: once after construction, with the cost, utility
 * and margin column names, and again on every binding target update, with a fixed list of name
 * columns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Utility.DocumentUtility.Dgv
{
    /// <summary>
    /// Lógica de interacción para DgvDocumentUtilityView.xaml
    /// </summary>
    public partial class DgvDocumentUtilityView : UserControl
    {
        UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        List<string> listColumnsWidthRelative = new List<string> { "NameCustumer", "NameAgent" };
        public DgvDocumentUtilityView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, since Dgv is only created there.
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(
                Dgv,
                new List<string>() { "AmountCost", "Utility", "Margin" });
        }

        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Sender is cast to DataGrid, so this handler must stay attached only to a DataGrid.
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender , listColumnsWidthRelative);
        }
    }
}
