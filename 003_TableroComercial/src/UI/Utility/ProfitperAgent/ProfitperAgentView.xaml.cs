/*
 * Moves keyboard focus through the filter fields when Enter is pressed, from the initial date to
 * the final date and then to the document type list. Every TextBox inside the border selects all
 * of its text when it gets focus, through the style's GotFocus handler.
 */
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Utility.ProfitperAgent
{
    /// <summary>
    /// Interaction logic for ProfitperAgentView.xaml
    /// </summary>
    public partial class ProfitperAgentView : UserControl
    {
        public ProfitperAgentView()
        {
            InitializeComponent();
        }

        private void InitialDatePicker_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.FinalDatePicker.Focus();
                // Marking Enter as handled stops the date picker from acting on the same key after
                // focus has moved.
                e.Handled = true;
            }
        }

        private void FinalDatePicker_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.ModelDocumentComboBox.Focus();
                e.Handled = true;
            }
        }

        private void TxtBoxAprox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            new Domain.Utilities.UtilitiesActionsForEvents().SelectAllWithoutAddFocus((TextBox)sender);
        }

        /// <summary>
        /// A new document model reloads its concepts through SelectChangedCommand.
        /// </summary>
        private void ModelDocumentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Input.ICommand command = (DataContext as ProfitperAgentViewModel)?.SelectChangedCommand;
            if (command?.CanExecute(null) == true) command.Execute(null);
        }
    }
}
