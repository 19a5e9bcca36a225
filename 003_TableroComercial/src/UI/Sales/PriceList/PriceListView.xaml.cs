/*
 * Code-behind for the price list screen: Enter moves keyboard focus forward from the tax check
 * boxes and combo boxes, and a text box's content is selected when it gains focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Sales.PriceList
{
    /// <summary>
    /// Interaction logic for PriceListView.xaml
    /// </summary>
    public partial class PriceListView : UserControl
    {
        #region Constructor
        public PriceListView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Focus moves only when the event's original source is the ComboBox itself, so
                // Enter pressed in an element inside the combo box is left alone.
                if (e.OriginalSource is ComboBox c)
                    c.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        private void CheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Mirrors the ComboBox handler; neither handler sets e.Handled, so other handlers
            // still receive the key.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (e.OriginalSource is CheckBox c)
                    c.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }


        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The sender is cast to TextBox, so this handler may only be attached to text boxes; a
            // new helper is created on every focus.
            UtilitiesActionsForEvents UtilitiesActionsForEvents = new UtilitiesActionsForEvents();
            UtilitiesActionsForEvents.SelectAllWithoutAddFocus((TextBox)sender);
        }

        #endregion

    }
}
