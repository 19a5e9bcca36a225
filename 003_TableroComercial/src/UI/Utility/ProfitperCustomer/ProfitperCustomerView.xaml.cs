/*
 * Code-behind for the profit-per-customer filter panel. Pressing Enter moves focus from the
 * initial date to the final date and then to the document combo box, and a text box that gains
 * focus has all its text selected through the shared utility helper.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Utility.ProfitperCustomer
{
    /// <summary>
    /// Lógica de interacción para ProfitperCustomerView.xaml
    /// </summary>
    public partial class ProfitperCustomerView : UserControl
    {
        UtilitiesActionsForEvents utilitiesActions = new UtilitiesActionsForEvents();
        public ProfitperCustomerView()
        {
            InitializeComponent();
        }

        private void InitialDatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FinalDatePicker.Focus();
                // Marking the key handled keeps the date picker from also acting on Enter.
                e.Handled = true;
            }
        }

        private void FinalDatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ModelDocumentComboBox.Focus();
                e.Handled = true;
            }
        }

        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            utilitiesActions.SelectAllWithoutAddFocus((TextBox)sender);
        }

        /// <summary>
        /// A new document model reloads its concepts through SelectChangedCommand.
        /// </summary>
        private void ModelDocumentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ICommand command = (DataContext as ProfitperCustomerViewModel)?.SelectChangedCommand;
            if (command?.CanExecute(null) == true) command.Execute(null);
        }
    }
}
