/*
 * Wires a purchasing-report window to its view model and handles keyboard navigation. One
 * constructor builds its own view model; the other takes one from outside and resets its
 * radio-button defaults once the window has loaded. Preview key handlers turn Enter into a move to
 * the next focusable control. A routed close command and a text-box focus helper complete the
 * wiring.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Core;
using System.Windows.Controls.Primitives;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    /// <summary>
    /// Interaction logic for PurchaseReportView.xaml
    /// </summary>
    public partial class PurchaseReportView : Window
    {
        #region [===== CONSTRUCTORS =====]
        /// <summary>
        /// Deafult constructor, it generate a ViewModel and assign it as DataContext
        /// </summary>
        public PurchaseReportView()
        {
            InitializeComponent();
            // The view model receives this window; the Loaded handler is not attached here, so
            // ResetValuesRB is not called on this path.
            DataContext = new PurchaseReportViewModel(this);
        }

        /// <summary>
        /// Opened from the menu: the window belongs to the main window and builds its own view
        /// model.
        /// </summary>
        /// <param name="pOwner">Window that owns this one</param>
        public PurchaseReportView(Window pOwner) : this()
        {
            this.TryToAssignOwner(pOwner);
        }

        /// <summary>
        /// Construct a new View with the parameter as DataContext, it subscribe an evenhandler to Loaded event
        /// </summary>
        /// <param name="DContext">ViewModel assigned as DataContext</param>
        internal PurchaseReportView(PurchaseReportViewModel DContext)
        {
            InitializeComponent();
            this.DataContext = DContext;
            // Subscribing after DataContext is set means OnWindowLoaded finds the supplied view
            // model when it runs.
            this.Loaded += OnWindowLoaded;
        }
        #endregion [===== CONSTRUCTORS =====]

        #region [===== EVENT HANDLERS =====]
        /// <summary>
        /// When ViewModel loaded, it calls to ResetValuesRB to set up default configuration
        /// </summary>
        /// <param name="sender">OnWindowLoaded initiator</param>
        /// <param name="e">EventArgs</param>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a PurchaseReportViewModel, the cast yields null and no reset
            // happens.
            Focus();
            (DataContext as PurchaseReportViewModel)?.ResetValuesRB();
        }

        /// <summary>
        /// When pressed enter, it is capture by the handler and calls to Next in FocusNavigationDirection to display next ucControl in window
        /// </summary>
        /// <param name="sender">RadioButton initiator</param>
        /// <param name="e">EventArgs</param>
        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return is intercepted; other keys reach the radio button as usual.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as RadioButton)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Marking the event handled stops Enter from going on to other handlers, even when
                // OriginalSource was not a RadioButton and focus did not move.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handling Next step of a DatePicker
        /// </summary>
        /// <param name="sender">InitialDatePicker initiator</param>
        /// <param name="e">EventArgs</param>
        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // OriginalSource is the picker's inner DatePickerTextBox, so focus only moves when
            // Enter comes from the text part.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as DatePickerTextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Close command bind to close a Window
        /// </summary>
        /// <param name="sender">CommandBinding who trigger this event</param>
        /// <param name="e">EvenArgs</param>
        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing from here lets whatever raises the close command shut the window.
            Close();
        }

        /// <summary>
        /// It select all text from a TextBox
        /// </summary>
        /// <param name="sender">TextBox initiator</param>
        /// <param name="e">EventArgs</param>
        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if this handler is attached to anything other than a TextBox.
            new UtilitiesActionsForEvents().SelectAllWithoutAddFocus((TextBox)sender);
        }
        #endregion [===== EVENT HANDLERS =====]
    }
}
