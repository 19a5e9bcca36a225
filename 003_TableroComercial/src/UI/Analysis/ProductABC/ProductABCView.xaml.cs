/*
 * Code-behind for the product ABC view. The constructor hides the Utility column through the
 * shared helper once the XAML is loaded, each grid binding update passes the Name column list to
 * the same helper, and Enter in the ComboBox moves focus onward.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.UI.Analysis.ProductABC
{
    /// <summary>
    /// Lógica de interacción para ProductABCView.xaml
    /// </summary>
    public partial class ProductABCView
    {
        #region Desicion de diseño Controller MVP
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        #endregion

        #region Variables locales
        //Listado datos Float, Double, Decimal
        private readonly List<string> listColumnsWidthRelative = new List<string>() { "Name" };
        #endregion

        #region constructors
        internal ProductABCView()
        {
            // Must come first: Dgv is assigned here, and the helper call below uses it.
            InitializeComponent();

            //Ocultar columna por permiso específico
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string>() { "Utility" });
        }
        #endregion

        #region methods
        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e) =>
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter only shifts focus to the next control; e.Handled is not set, so the key event
            // keeps routing.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as ComboBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Passes the chosen representation to SelChangeCommand, which re-sorts the calculated
        /// rows by it; the command refuses while there are no rows or a process runs.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object item = ((ComboBox)sender).SelectedItem;
            if (DataContext is ABCReportsViewModelBase vm && vm.SelChangeCommand?.CanExecute(item) == true)
                vm.SelChangeCommand.Execute(item);
        }
        #endregion
    }
}
