/*
 * Permission profiles window: tries to attach the caller as owner and sets a new
 * PermissionProfilesConfigViewModel as DataContext before InitializeComponent; the view model's
 * SelectedViewModel (the profile content) is shown through the window's data templates.
 */
using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig
{
    /// <summary>
    /// Lógica de interacción para PermissionProfilesConfigView.xaml
    /// </summary>
    public partial class PermissionProfilesConfigView : Window
    {
        public PermissionProfilesConfigView(Window pOwner)
        {
            this.TryToAssignOwner(pOwner);
            DataContext = new PermissionProfilesConfigViewModel();
            InitializeComponent();
        }
    }
}
