/*
 * Code-behind for a movements grid tab. After each binding target update it asks the shared sizing
 * helper to adjust the grid, treating the "Name" column as the relative-width one.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    /// <summary>
    /// Interaction logic for TabMovementsView.xaml
    /// </summary>
    public partial class TabMovementsView : UserControl
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        private readonly List<string> listColumnsWidthRelative = new List<string> { "Name" };
        public TabMovementsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast requires the handler to be attached only to a DataGrid; any other sender throws
        /// InvalidCastException.
        /// </summary>
        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }
}
