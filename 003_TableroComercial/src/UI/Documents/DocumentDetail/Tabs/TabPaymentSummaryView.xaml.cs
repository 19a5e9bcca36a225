/*
 * Code-behind for the payment-summary tab. Each time a binding in its DataGrid updates the target,
 * it passes that grid and a one-entry column list holding "NameConcept" to the shared helper's
 * DGV_TargetUpdate_Space method.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    public partial class TabPaymentSummaryView : UserControl
    {
        public TabPaymentSummaryView()
        {
            InitializeComponent();
        }
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();

        private readonly List<string> listColumnsWidthRelative = new List<string>
        {
            "NameConcept"
        };

        private void Dgv_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
        }
    }


}
