/*
 * Code-behind for the slow-moving stock screen. The constructor hides cost columns from users
 * without sales-utility access. The other handlers move keyboard focus forward on Enter, resize
 * the grid's relative columns whenever its binding updates, and select a text box's whole contents
 * on focus. All handlers share one UtilitiesActionsForEvents instance, and the column hiding
 * happens only once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace Tablero_Comercial.UI.Inventory.LowRotationProduct
{
    /// <summary>
    /// Lógica de interacción para LowRotationProductView.xaml
    /// </summary>
    public partial class LowRotationProductView : UserControl
    {
        #region Global atributes

        readonly Domain.Utilities.UtilitiesActionsForEvents GlobalActionsForEvents = new Domain.Utilities.UtilitiesActionsForEvents();

        /// <summary>
        /// Column names passed to DGV_TargetUpdate_Space on every binding update of Dgv.
        /// </summary>
        readonly List<string> listColumnsWidthRelative = new List<string>()
        {
            "NameProduct", "NameStore",
        };

        #endregion Global atributes

        #region Constructor

        public LowRotationProductView()
        {
            // This must run first because it creates Dgv, whose Columns collection is scanned
            // below.
            InitializeComponent();

            // Matched exactly against SortMemberPath with List.Contains, which is case-sensitive:
            // a column with "Cost" is hidden, but one with "CostTotal" or "cost" stays visible.
            var listaLetrasRestringidas = new List<string>() { "Cost" };

            // Checked once here, so only columns already in Dgv.Columns at this point can be
            // hidden; columns added later are not checked.
            if (!Domain.RuntimeEnvironment.SalesUtilityAccess)
            {
                foreach (System.Windows.Controls.DataGridColumn dc in Dgv.Columns)
                {
                    if (listaLetrasRestringidas.Contains(dc.SortMemberPath))
                    {
                        // Collapsed takes the column out of the layout, so it keeps no width,
                        // unlike Hidden.
                        dc.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        #endregion Constructor

        #region Events Fast

        /// <summary>
        /// Al generar un cambio en datagrid, actualiza el ancho de una columna segun el espacio disponible
        /// en el resto de la ventana
        /// </summary>
        /// <param name="sender">Objeto de datagrid</param>
        /// <param name="e">Objeto de argumentos de información generados al actualizar la tabla</param>
        private void Dgv_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Runs on every TargetUpdated of the grid, so the widths follow each data refresh.
            GlobalActionsForEvents.DGV_TargetUpdate_Space((System.Windows.Controls.DataGrid)sender, listColumnsWidthRelative);
        }

        /// <summary>
        /// Al momento de tocar el boton enter, selecciona automaticamente el siguiente item de la lista
        /// </summary>
        /// <param name="sender">Objeto de RadioButton</param>
        /// <param name="e">Objeto de argumentos de información del teclado generados al presionar una tecla</param>
        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as RadioButton)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Marking the event handled stops Enter from being routed on after focus has
                // moved.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Al momento de tocar el boton enter, selecciona automaticamente el siguiente item de la lista
        /// </summary>
        /// <param name="sender">Objeto de ComboBox</param>
        /// <param name="e">Objeto de argumentos de información del teclado generados al presionar una tecla</param>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the RadioButton and DatePicker handlers, this leaves e.Handled false, so the
            // Enter key keeps routing after focus moves.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as ComboBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Al momento de tocar el boton enter, selecciona automaticamente el siguiente item de la lista
        /// </summary>
        /// <param name="sender">Objeto de datePicker</param>
        /// <param name="e">Objeto de argumentos de información del teclado generados al presionar una tecla</param>
        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as System.Windows.Controls.Primitives.DatePickerTextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Al momento de tocar el boton enter, selecciona automaticamente el siguiente item de la lista
        /// </summary>
        /// <param name="sender">Objeto de CheckBox</param>
        /// <param name="e">Objeto de argumentos de información del teclado generados al presionar una tecla</param>
        private void CheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // As in the ComboBox handler, focus moves but the key is not marked handled.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as CheckBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Al entrar en el text entry se selecciona automaticamente todo el comportamiento
        /// </summary>
        /// <param name="sender">Objeto de TextBox</param>
        /// <param name="e">Objeto de argumentos de información del comportameinto</param>
        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Casts sender directly, so attaching this handler to anything other than a TextBox
            // throws InvalidCastException.
            GlobalActionsForEvents.SelectAllWithoutAddFocus((System.Windows.Controls.TextBox)sender);
        }

        #endregion Events Fast
    }
}
