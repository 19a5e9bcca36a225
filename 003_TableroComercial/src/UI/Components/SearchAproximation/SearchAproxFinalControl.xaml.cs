/*
 * Hosts the text box for the final element of an approximate search and passes what the user types
 * to the view model held in DataContext. Four dependency properties let a parent set a shared-size
 * flag, two shared-size group names and a hint text, with defaults false, empty, empty and
 * "Elemento Final". The text handler passes a change on only when it comes while the box has
 * keyboard focus, the context is a SearchAproximationViewModel, and that model's command accepts
 * the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Components.SearchAproximation
{
    /// <summary>
    /// Lógica de interacción para UserControl.xaml
    /// </summary>
    public partial class SearchAproxFinalControl : UserControl
    {
        /// <summary>
        /// Registered as a WPF dependency property so it can be bound and styled. Bindings call
        /// SetValue directly, not the CLR wrapper below, so any logic added to that setter would be
        /// skipped when the value comes from a binding.
        /// </summary>
        public static readonly DependencyProperty RequireSharedSizeScopeProperty =
        DependencyProperty.Register("RequireSharedSizeScope",
        typeof(bool),
        typeof(SearchAproxFinalControl),
        new PropertyMetadata(false));

        public static readonly DependencyProperty ShareNameFirstRowProperty =
        DependencyProperty.Register("ShareNameFirstRow",
        typeof(string),
        typeof(SearchAproxFinalControl),
        new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ShareNameSecondRowProperty =
        DependencyProperty.Register("ShareNameSecondRow",
        typeof(string),
        typeof(SearchAproxFinalControl),
        new PropertyMetadata(string.Empty));

        /// <summary>
        /// When no parent sets a hint, this literal default is what the property returns.
        /// </summary>
        public static readonly DependencyProperty TextBoxHintProperty =
        DependencyProperty.Register("TextBoxHint",
        typeof(string),
        typeof(SearchAproxFinalControl),
        new PropertyMetadata("Elemento Final"));

        public bool RequireSharedSizeScope
        {
            get => (bool)GetValue(RequireSharedSizeScopeProperty);
            set => SetValue(RequireSharedSizeScopeProperty, value);
        }

        public string ShareNameFirstRow
        {
            get => (string)GetValue(ShareNameFirstRowProperty);
            set => SetValue(ShareNameFirstRowProperty, value);
        }

        public string ShareNameSecondRow
        {
            get => (string)GetValue(ShareNameSecondRowProperty);
            set => SetValue(ShareNameSecondRowProperty, value);
        }

        public string TextBoxHint
        {
            get => (string)GetValue(TextBoxHintProperty);
            set => SetValue(TextBoxHintProperty, value);
        }

        public SearchAproxFinalControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Seleccionar en su totalidad de un textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbElementFinal_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectionLength = 0;
            (sender as TextBox).SelectionStart = (sender as TextBox).Text?.Length ?? 0; //Si está presente, selecciona el texto
        }

        /// <summary>
        /// Hands the view model's search only the changes the user types (the box has keyboard
        /// focus), not the one raised when the binding writes the code.
        /// </summary>
        private void TbElementFinal_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The pattern match makes the handler do nothing when DataContext is null or of
            // another type. The sender, which is the TextBox itself, is the argument to both
            // CanExecute and Execute. The direct cast requires the event to come from a TextBox.
            if (((TextBox)sender).IsKeyboardFocused && DataContext is SearchAproximationViewModel vm && vm.TextChangedCommand.CanExecute(sender))
                vm.TextChangedCommand.Execute(sender);
        }
    }
}
