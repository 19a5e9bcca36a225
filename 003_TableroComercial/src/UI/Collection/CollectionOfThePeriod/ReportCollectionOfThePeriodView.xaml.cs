/*
 * Code-behind for the period collection report: whenever the table raises TargetUpdated, the
 * handler passes the grid and a fixed list of column names to one shared helper instance.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.UI.Collection.CollectionOfThePeriod;

namespace Tablero_Comercial.UI.Collection.CollectionOfThePeriod
{
    /// <summary>
    /// Interaction logic for ReportCollectionOfThePeriodView.xaml
    /// </summary>
    public partial class ReportCollectionOfThePeriodView : UserControl
    {
        readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        /// <summary>
        /// Built once and reused on every update.
        /// </summary>
        readonly List<string> listColumnsWidthRelative = new List<string>() { "NameCustomer", "NameAgent" };

        public ReportCollectionOfThePeriodView()
        {
            InitializeComponent();
        }
        #region DATA GRID VIEW
        /// <summary>
        /// Wired to TargetUpdated in the XAML; the cast holds because only the DataGrid uses this
        /// handler.
        /// </summary>
        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
        #endregion
    }
}
