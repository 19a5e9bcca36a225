/*
 * Grid control for the annual customer profit report. At construction it hides, according to
 * permission, the cost, utility and margin columns for the totals and for each indexed Amounts
 * entry. On Loaded it hands its DataGrid to its view model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Utility.AnnualCustomerProfit.Dgv
{
    /// <summary>
    /// Lógica de interacción para DgvAnnualCustomerProfitView.xaml
    /// </summary>
    public partial class DgvAnnualCustomerProfitView : UserControl
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        public DgvAnnualCustomerProfitView()
        {
            InitializeComponent();
            List<string> columns = new List<string> { "AmountCost", "Utility", "Margin" };
            // Indices 0 to 10 give eleven Amounts entries, so 3 total paths plus 33 indexed paths
            // are checked.
            for (int i = 0; i < 11; i++)
            {
                columns.Add($"Amounts[{i}].AmountCost");
                columns.Add($"Amounts[{i}].Utility");
                columns.Add($"Amounts[{i}].Margin");
            }

            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, columns);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as DgvAnnualCustomerProfitViewModel).Dgv = Dgv;
        }
    }
}
