/*
 * Wires the XAML's key and Close-command handlers: Enter advances focus from the date and format
 * fields, and Close shuts the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.UI.Sales.DaySales;

namespace Tablero_Comercial.UI.Sales.DaySales {
    public partial class DaySalesView : Window {

        public DaySalesView() {
            InitializeComponent();
        }

        /// <summary>
        /// Opened from the menu: the window belongs to the owner and builds its own view model.
        /// </summary>
        public DaySalesView(Window pOwner) {
            this.TryToAssignOwner(pOwner);
            DataContext = new DaySalesViewModel() { WinTeam = this };
            InitializeComponent();
        }

        /// <summary>
        /// Reopened after a run: the view model keeps the user's choices and now reports to this
        /// window.
        /// </summary>
        internal DaySalesView(Window pOwner, DaySalesViewModel pVM) {
            this.TryToAssignOwner(pOwner);
            pVM.WinTeam = this;
            InitializeComponent();
            DataContext = pVM;
        }

        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                (e.OriginalSource as System.Windows.Controls.Primitives.DatePickerTextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Marking it handled stops this Enter from reaching the picker's own text box.
                e.Handled = true;
            }
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Unlike the date handler, this does not mark Enter handled, so the combo box still
            // receives it.
            if (e.Key == Key.Return) {
                (e.OriginalSource as ComboBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
            Close();
        }

    }

}
