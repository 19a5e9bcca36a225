/*
 * Code-behind for the stock-level view: it hides a permission-restricted grid column once at
 * construction, adjusts the named grid columns every time a binding updates the grid, and turns
 * the Enter key into a move to the next focusable control for radio buttons, date picker text
 * boxes and combo boxes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Domain.Utilities;
using DataTransferEventArgs = System.Windows.Data.DataTransferEventArgs;

namespace Tablero_Comercial.UI.Inventory.MaximusMinimous
{
    /// <summary>
    ///     Interaction logic for MaximusMinimousView.xaml
    /// </summary>
    public partial class MaximusMinimousView : UserControl
    {
        private readonly UtilitiesActionsForEvents GlobalActionsForEvents = new UtilitiesActionsForEvents();

        private readonly List<string> listColumnsWidthRelative = new List<string>
            {"NameProduct", "NameStore"};

        public MaximusMinimousView()
        {
            InitializeComponent();
            // Runs after InitializeComponent because Dgv exists only once the XAML has loaded.
            GlobalActionsForEvents.Hidden_ColunmDGV_ByPermission(Dgv, new List<string> { "CostoReorden" });
        }

        /// <summary>
        /// Fires on each binding update of the grid and passes the two column names from
        /// listColumnsWidthRelative.
        /// </summary>
        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e) =>
            GlobalActionsForEvents.DGV_TargetUpdate_Space((DataGrid) sender, listColumnsWidthRelative);

        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            if (e.OriginalSource is RadioButton item1)
            {
                item1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            // Marked handled even when the source is not a radio button, so Enter stops here.
            e.Handled = true;
        }

        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            // Inside a date picker, the Enter key comes from its inner DatePickerTextBox, not from
            // the picker itself.
            if (e.OriginalSource is System.Windows.Controls.Primitives.DatePickerTextBox Textbox )
            {
                Textbox?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            e.Handled = true;
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            // Focus moves on, but the event is not marked handled, so the combo box still receives
            // the Enter key.
            if (e.OriginalSource is ComboBox comboBox)
            {
                comboBox?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            GlobalActionsForEvents.SelectAllWithoutAddFocus((TextBox)sender);
        }
    }
}
