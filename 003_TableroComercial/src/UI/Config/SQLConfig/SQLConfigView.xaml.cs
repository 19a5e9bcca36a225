/*
 * Settings window whose constructor tries to attach the caller as owner before building the layout
 * from markup.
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
        }
    }
}
