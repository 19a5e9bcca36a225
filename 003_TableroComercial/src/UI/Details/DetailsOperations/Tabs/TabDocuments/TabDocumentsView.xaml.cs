/*
 * WPF control for a document grid; its constructor sends the cost, utility and margin columns to a
 * permission-based hiding helper and collapses three summary text blocks when sales utility access
 * is off. Each binding target update passes the grid and two column names to a shared spacing
 * helper.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Models.Const;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Details.DetailsOperations.Tabs.TabDocuments;

public partial class TabDocumentsView : UserControl
{
    private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new();
    private readonly List<string> listColumnsWidthRelative = ["NameCustumer", "NameAgent"];

    public TabDocumentsView()
    {
        InitializeComponent();
        GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, [nameof(DocMetadata.AmountCost), nameof(DocMetadata.Utility), nameof(DocMetadata.Margin)]);

        // Users with sales utility access return early and keep the three text blocks visible.
        if (RuntimeEnvironment.SalesUtilityAccess)
            return;

        TBlockCost.Visibility = System.Windows.Visibility.Collapsed;
        TBlockUtility.Visibility = System.Windows.Visibility.Collapsed;
        TBlockMargen.Visibility = System.Windows.Visibility.Collapsed;
    }

    private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
    {
        GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
    }
}
