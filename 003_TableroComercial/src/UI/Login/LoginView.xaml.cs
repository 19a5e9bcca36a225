using Tablero_Comercial.Core;
using System.Windows;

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

    }
}
