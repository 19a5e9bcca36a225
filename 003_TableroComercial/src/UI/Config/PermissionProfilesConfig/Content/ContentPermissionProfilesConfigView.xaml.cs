/*
 * Code-behind loads the profile search screen and, when the search text box gains focus, passes
 * that box to SelectAllWithoutAddFocus from UtilitiesActionsForEvents.
 */
using System.Windows;
using System.Windows.Controls;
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
    }
}
