/*
 * Code-behind for the inventory report window. The constructor builds the window and gives it an
 * InventoryReportViewModel that receives the window itself. On load, the window takes focus and
 * asks the view model to reset its radio button values. Pressing Enter moves focus to the next
 * control from radio buttons, date picker text boxes and combo boxes. The close command shuts the
 * window, and a text box selects its contents on focus.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.CustomControls;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    /// <summary>
    /// Lógica de interacción para InventoryReportView.xaml
    /// </summary>
    public partial class InventoryReportView : Window
    {
        public InventoryReportView()
        {
            InitializeComponent();
            DataContext = new InventoryReportViewModel(this);
        }

        public InventoryReportView(Window pOwner) : this()
        {
            this.TryToAssignOwner(pOwner);
        }

        /// <summary>
        /// Opens the window again over the view model of an earlier one, keeping its choices.
        /// </summary>
        internal InventoryReportView(Window pOwner, InventoryReportViewModel pVM)
        {
            this.TryToAssignOwner(pOwner);
            pVM.WinTeam = this;
            InitializeComponent();
            DataContext = pVM;
        }

        #region Evento para el teclado 
        /// <summary>
        /// funcion encargada del evento de la ventana
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The null-conditional call skips the reset when the DataContext is not an
            // InventoryReportViewModel.
            this.Focus();
            (this.DataContext as InventoryReportViewModel)?.ResetValuesRB();
        }

        /// <summary>
        /// Función para moverse a controles de tipo radio button con el "Enter".
        /// </summary>
        private void RadioButton_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking the key handled keeps the same Enter from reaching other handlers after
            // focus has moved.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as RadioButton)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Función para moverse a controles de tipo "DatePickerCustom" con el "Enter".
        /// </summary>
        private void DatePicker_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the text box inside the date picker qualifies, because the handler checks the
            // original source rather than the picker itself.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as System.Windows.Controls.Primitives.DatePickerTextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Función para moverse a controles de tipo "ComboBox" con el "Enter".
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Unlike the other two handlers, Enter is not marked handled here, so it still reaches
            // the combo box.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as ComboBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

        }
        #endregion

        #region evento ingresado dinamicamente por xaml
        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Each time the text box gains focus, it is handed to SelectAllWithoutAddFocus.
            new UtilitiesActionsForEvents().SelectAllWithoutAddFocus(((TextBox)sender));
        }
    }
}
