/*
 * Code-behind for the customer analysis table, with two handlers wired in its markup. One passes a
 * focused Aproximado TextBox to a helper. The other re-runs a column-spacing helper each time the
 * Customers binding updates.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Analysis.CustomerAnalysis
{
    /// <summary>
    /// Lógica de interacción para CustomerAnalysisView.xaml
    /// </summary>
    public partial class CustomerAnalysisView : UserControl
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        /// <summary>
        /// Column names passed to the spacing helper on every update.
        /// </summary>
        List<string> listColumnsWidthRelative = new List<string>() { "Name" };
        public CustomerAnalysisView()
        {
            InitializeComponent();
        }
        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e) {
            // Makes a new helper instance for each focus instead of using the shared field.
            UtilitiesActionsForEvents utilities = new UtilitiesActionsForEvents();
            utilities.SelectAllWithoutAddFocus((TextBox)sender);
        }

        private void DataGrid_TargetUpdated(object sender, DataTransferEventArgs e) {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }
}
