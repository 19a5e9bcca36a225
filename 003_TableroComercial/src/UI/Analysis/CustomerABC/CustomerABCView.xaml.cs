/*
 * Code-behind for the customer ABC view. It passes the results grid and its column names to a
 * shared event helper, both at construction and on each binding update, and moves focus on Enter
 * in the selector.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.UI.Analysis.CustomerABC {
    public partial class CustomerABCView {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        /// <summary>
        /// Column names handed to the width helper on every grid update; only "Name" is listed.
        /// </summary>
        private readonly List<string> listColumnsWidthRelative = new List<string>{ "Name"};
        public CustomerABCView() {
            InitializeComponent();
            // Runs after InitializeComponent because Dgv is null until the XAML loads.
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string> {"Utility"});
        }
        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e) {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid) sender, listColumnsWidthRelative);
        }
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            // The null-conditional call skips the move when OriginalSource is not a ComboBox.
            if (e.Key == Key.Return) {
                (e.OriginalSource as ComboBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        /// <summary>
        /// Passes the chosen representation to SelChangeCommand, which re-sorts the calculated
        /// rows by it; the command refuses while there are no rows or a process runs.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            object item = ((ComboBox) sender).SelectedItem;
            if (DataContext is ABCReportsViewModelBase vm && vm.SelChangeCommand?.CanExecute(item) == true) {
                vm.SelChangeCommand.Execute(item);
            }
        }
    }
}
