/*
 * Sets up the stock-movement report window: it creates its own view model with a reference to
 * itself, then on load takes keyboard focus and has the view model reset the radio buttons. The
 * Enter handlers make the key act like Tab by moving focus to the next control.
 */
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.CustomControls;
using Tablero_Comercial.Domain.Utilities;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    public partial class KardexProductsView : Window
    {
        public KardexProductsView()
        {
            InitializeComponent();
            DataContext = new KardexProductsViewModel(this);
        }

        /// <summary>
        /// Opened from the main menu: the main window owns it and it makes its own view model.
        /// </summary>
        public KardexProductsView(Window pOwner) : this()
        {
            this.TryToAssignOwner(pOwner);
        }

        /// <summary>
        /// Opened again over the view model of the window it replaces, so the options, ranges and
        /// run chosen there stay; the view model then works with this window.
        /// </summary>
        internal KardexProductsView(Window pOwner, KardexProductsViewModel pViewModel)
        {
            this.TryToAssignOwner(pOwner);
            pViewModel.WinTeam = this;
            InitializeComponent();
            DataContext = pViewModel;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The window takes focus before the radio-button reset. The view model call is skipped
            // if DataContext is not a KardexProductsViewModel.
            Focus();
            (DataContext as KardexProductsViewModel)?.ResetValuesRB();
        }

        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                (e.OriginalSource as System.Windows.Controls.RadioButton)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Marking Enter handled stops it from routing any further.
                e.Handled = true;
            }
        }

        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                (e.OriginalSource as System.Windows.Controls.Primitives.DatePickerTextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This handler does not mark Enter handled, so the key keeps routing after focus
            // moves.
            if (e.Key == Key.Enter)
            {
                (e.OriginalSource as System.Windows.Controls.ComboBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The cast requires the sender to be a TextBox and throws InvalidCastException for any
            // other control.
            new UtilitiesActionsForEvents().SelectAllWithoutAddFocus((System.Windows.Controls.TextBox)sender);
        }
    }
}
