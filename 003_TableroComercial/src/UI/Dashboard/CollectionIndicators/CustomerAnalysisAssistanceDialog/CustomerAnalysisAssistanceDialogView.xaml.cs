using System.Windows;
using System.Windows.Controls;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators.CustomerAnalysisAssistanceDialog
{
    /// <summary>
    /// Lógica de interacción para CustomerAnalysisAssistanceDialogView.xaml
    /// </summary>
    public partial class CustomerAnalysisAssistanceDialogView : Window
    {
        /// <summary>
        /// Analysis of the payment behaviour of one customer; the dialog closes with a true result
        /// once the new analysis is saved.
        /// </summary>
        public CustomerAnalysisAssistanceDialogView(Window owner, int idCustomer)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
            DataContext = new CustomerAnalysisAssistanceDialogViewModel(idCustomer, this);
        }

        /// <summary>
        /// A new sale type (cash, credit or both) reloads its concepts.
        /// </summary>
        private void TypeConcept_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is CustomerAnalysisAssistanceDialogViewModel vm && vm.SelectChangedCommand.CanExecute(null))
                vm.SelectChangedCommand.Execute(null);
        }
    }
}
