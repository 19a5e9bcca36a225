/*
 * Code-behind for the products tab grid. On construction a shared helper hides the cost, utility
 * and margin columns by permission. The three matching total text blocks are collapsed when the
 * runtime environment lacks sales-utility access. Each time a binding pushes data into the grid,
 * the helper recomputes column widths using the three name columns listed below.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Details.DetailsOperations.Tabs.TabProducts
{
  /// <summary>
  /// Lógica de interacción para TabProductsView.xaml
  /// </summary>
  public partial class TabProductsView : UserControl
  {
    #region Instance

    /// <summary>
    /// One helper instance serves both the constructor and the data-update handler.
    /// </summary>
    private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();

    #endregion

    #region { List Initials }

    /// <summary>
    /// Names of the columns handed to the width helper on every data update.
    /// </summary>
    private readonly List<string> listColumnsWidthRelative = new List<string> { "NameCustumer", "NameProduct", "NameAgent" };

    #endregion

    #region Constructor

    public TabProductsView()
    {
      InitializeComponent();

      // Validation : Has permission on the columns of the DataGrid
      GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string> { "AmountCost", "Utility", "Margin" });


      #region Validation: Hidden Labels Cost, Utility and Margen/s Sales

      //Check permits
      if (!RuntimeEnvironment.SalesUtilityAccess)
      {
        // Collapsed rather than hidden, so the labels take no layout space when access is denied.
        TBlockCost.Visibility = Visibility.Collapsed;
        TBlockUtility.Visibility = Visibility.Collapsed;
        TBlockMargen.Visibility = Visibility.Collapsed;
      }
      #endregion


    }

    #endregion

    #region { Resolution  for Width all Columns of the DataGrid  }
    /// <summary>
    /// WPF raises TargetUpdated only for bindings that set NotifyOnTargetUpdated. Without that flag
    /// the widths are never recomputed.
    /// </summary>
    private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
    {
      GlobalActionsForEvents.DGV_TargetUpdate_Space((System.Windows.Controls.DataGrid)sender, listColumnsWidthRelative);
    }
    #endregion
  }
}
