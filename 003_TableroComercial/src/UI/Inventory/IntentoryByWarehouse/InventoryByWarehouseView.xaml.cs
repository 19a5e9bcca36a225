/*
 * Code-behind for the report options window. The constructor gives the window's view model a
 * reference to the window. The key handlers make Enter move focus to the next control. The Close
 * command shuts the window, and a text box's content is selected when it gets focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Inventory.IntentoryByWarehouse
{
    /// <summary>
    /// Lógica de interacción para InventoryByWarehouseView.xaml
    /// </summary>
    public partial class InventoryByWarehouseView : Window
    {
        public InventoryByWarehouseView()
        {
            this.DataContext = new InventoryByWarehouseViewModel(this);
            
            InitializeComponent();
        }

        public InventoryByWarehouseView(Window pOwner) : this()
        {
            this.TryToAssignOwner(pOwner);
        }

        /// <summary>
        /// Opens the window again over the view model of an earlier one, keeping its choices.
        /// </summary>
        internal InventoryByWarehouseView(Window pOwner, InventoryByWarehouseViewModel pVM)
        {
            this.TryToAssignOwner(pOwner);
            pVM.WinTeam = this;
            InitializeComponent();
            DataContext = pVM;
        }
        
        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key.Return and Key.Enter are the same key value in WPF.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as DatePickerTextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Marked handled in the preview phase, so the control's own Enter handling never
                // runs.
                e.Handled = true;
            }
        }
        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as RadioButton)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }
        /// <summary>
        /// Unlike the other handlers, this one leaves e.Handled false, so Enter keeps routing after
        /// focus moves.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as ComboBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if the handler is attached to anything other than a TextBox.
            new UtilitiesActionsForEvents().SelectAllWithoutAddFocus((TextBox)sender);
        }
    }
}
