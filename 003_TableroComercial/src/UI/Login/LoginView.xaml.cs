using Tablero_Comercial.Core;
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Login
{
    /// <summary>
    /// Lógica de interacción para LoginView.xaml
    /// </summary>
    public partial class LoginView : Window
    {
        #region Constructors

        public LoginView()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// A PasswordBox cannot bind its password, so each change is copied to the view model.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).Password = ((PasswordBox)sender).Password;
        }

    }
}
