/*
 * Code-behind for the agent ABC view: hides the Utility column without cost access, re-sizes the
 * Name column on each grid update, passes a new representation to the view model and moves focus
 * on Enter in the selector.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.UI.Analysis.AgentABC
{
    /// <summary>
    /// Lógica de interacción para AgentABCView.xaml; its DataContext is an AgentABCViewModel.
    /// </summary>
    public partial class AgentABCView : UserControl
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();
        private readonly List<string> listColumnsWidthRelative = new List<string> { "Name" };

        public AgentABCView()
        {
            InitializeComponent();
            // Runs after InitializeComponent because Dgv is null until the XAML loads.
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string> { "Utility" });
        }

        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid)sender, listColumnsWidthRelative);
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

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as ComboBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
