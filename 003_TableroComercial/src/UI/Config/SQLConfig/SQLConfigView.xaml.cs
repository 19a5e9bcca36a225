/*
 * Settings window whose constructor tries to attach the caller as owner before building the layout
 * from markup. The markup creates the SQLConfigViewModel; the password box, which cannot bind,
 * is filled from it and writes back to it.
 */
using System.Windows;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Config.SQLConfig {
    /// <summary>
    /// Lógica de interacción para SQLConfigView.xaml
    /// </summary>
    public partial class SQLConfigView : Window {
        public SQLConfigView(Window pOwner) {
            this.TryToAssignOwner(pOwner);
            InitializeComponent();
            PwdSql.Password = ((SQLConfigViewModel)DataContext).Password ?? string.Empty;
        }

        private void PwdSql_PasswordChanged(object sender, RoutedEventArgs e) {
            ((SQLConfigViewModel)DataContext).Password = PwdSql.Password;
        }
    }
}
