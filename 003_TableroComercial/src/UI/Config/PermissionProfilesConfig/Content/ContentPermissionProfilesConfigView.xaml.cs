/*
 * Code-behind loads the profile search screen and, when the search text box gains focus, passes
 * that box to SelectAllWithoutAddFocus from UtilitiesActionsForEvents; what the user types there
 * goes to the profile search.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig.Content
{
    /// <summary>
    /// Lógica de interacción para ContentPermissionProfilesConfigView.xaml
    /// </summary>
    public partial class ContentPermissionProfilesConfigView : UserControl
    {
        public ContentPermissionProfilesConfigView()
        {
            InitializeComponent();
        }

        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The cast assumes the handler is attached only to a TextBox, as it is on TxtBoxAprox.
            new UtilitiesActionsForEvents().SelectAllWithoutAddFocus((TextBox)sender);
        }

        /// <summary>
        /// Hands the profile search only the changes the user types (the box has keyboard focus),
        /// not the one raised when the binding writes the code.
        /// </summary>
        private void TxtBoxAprox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!((TextBox)sender).IsKeyboardFocused) return;
            ICommand command = (DataContext as ContentPermissionProfilesConfigViewModel)?.SearchAproxContext.TextChangedCommand;
            if (command?.CanExecute(sender) == true) command.Execute(sender);
        }
    }
}
