/*
 * Window for the sales report. The first constructor builds a new SalesReportViewModel tied to
 * this window. The second reattaches an existing view model by setting its WinTeam, so the user's
 * choices survive reopening. Enter in radio buttons and date pickers moves focus forward. Closing
 * during a running report asks first, and on confirmation cancels the close and disposes the view
 * model.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain.Utilities;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    /// <summary>
    /// Lógica de interacción para SalesReportView.xaml
    /// </summary>
    public partial class SalesReportView : Window
    {
        /// <summary>
        /// Opened from the menu: the window belongs to the owner and builds its own view model,
        /// which starts loading classifiers, concepts and warehouses.
        /// </summary>
        public SalesReportView(Window pOwner)
        {
            this.TryToAssignOwner(pOwner);
            DataContext = new SalesReportViewModel(this);
            InitializeComponent();
        }

        /// <summary>
        /// Reopened after a run: the view model keeps the user's choices and now reports to this
        /// window.
        /// </summary>
        internal SalesReportView(Window pOwner, SalesReportViewModel pVM)
        {
            this.TryToAssignOwner(pOwner);
            // The view model now reports to this window instead of the one it was built with.
            pVM.WinTeam = this;
            InitializeComponent();
            DataContext = pVM;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {            
            // Enter moves to the next control and is marked handled, so the radio button does not
            // process it further; the date picker handler below does the same.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as RadioButton)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as DatePickerTextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }


        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
            // Clears any application-wide cursor override so the pointer returns to normal once
            // the window is gone.
            Mouse.OverrideCursor = null;
        }

        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            new UtilitiesActionsForEvents().SelectAllWithoutAddFocus((TextBox)sender);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only a running report stops the close; otherwise the window closes normally.
            if(DataContext is SalesReportViewModel  _salesReportViewModel  )
            {
                if (_salesReportViewModel.IsExecutingReport)
                {
                    // The flag is raised before asking, so it is already set while the message box
                    // is open.
                    _salesReportViewModel.RequireCloseAfterProcess = true;
                    if (MessageBox.Show(this, "Existe una ejecución de reporte en curso. \n¿esta seguro de cerrar la ventana? \nDe ser así el reporte se cancelara y después se cerrará la ventana", "Reporte de ventas", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.None) == MessageBoxResult.OK)
                    {
                        // Confirmed: the close is still cancelled here, the view model is
                        // disposed, and RequireCloseAfterProcess stays true.
                        e.Cancel = true;
                        _salesReportViewModel.Dispose();
                    } else
                    {
                        // Declined: the flag is cleared and the window stays open with the report
                        // still running.
                        _salesReportViewModel.RequireCloseAfterProcess = false;
                        e.Cancel = true;
                    }
                }
            }
        }
    }
}
