/*
 * Code-behind for a user control around the DataGrid named Dgv, which passes the grid to a shared
 * helper object when it is built and again after each binding target update.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Utility.ProfitperAgent.Dgv
{
    public partial class DgvProfitperAgentView : UserControl
    {
        #region Variables Globales

        /// <summary>
        /// One helper instance serves both the constructor and every target-updated event of this
        /// control.
        /// </summary>
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        /// <summary>
        /// Column names handed to the helper on every target update; "Name" is the only entry.
        /// </summary>
        private readonly List<string> listColumnsWidthRelative = new List<string>() { "Name" };

        #endregion Variables Globales

        #region Constructor

        public DgvProfitperAgentView()
        {
            // Dgv exists only after InitializeComponent, so this call must come before the grid is
            // passed to the helper.
            InitializeComponent();

            //Hidden columns For permission
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(this.Dgv, new List<string> { "AmountCost", "Utility", "Margin" });
        }

        #endregion Constructor

        #region Métodos

        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // The sender is cast to DataGrid, so this handler must only be attached to a DataGrid.
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }

        #endregion Métodos
    }
}
