/*
 * Code-behind whose constructor loads the XAML layout and whose focus handler passes the focused
 * text box to a shared helper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Utility.AnnualCustomerProfit
{
    /// <summary>
    /// Lógica de interacción para AnnualCustomerProfitView.xaml
    /// </summary>
    public partial class AnnualCustomerProfitView : System.Windows.Controls.UserControl
    {
        public AnnualCustomerProfitView()
        {
            InitializeComponent();
        }

        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The sender must be a TextBox, or this cast throws InvalidCastException.
            new UtilitiesActionsForEvents().SelectAllWithoutAddFocus((TextBox)sender);
        }

        /// <summary>
        /// A new document model reloads its concepts through SelectChangedCommand.
        /// </summary>
        private void ModelDocumentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ICommand command = (DataContext as AnnualCustomerProfitViewModel)?.SelectChangedCommand;
            if (command?.CanExecute(null) == true) command.Execute(null);
        }
    }
}
