using System.Windows.Controls;

namespace Tablero_Comercial.UI.Config.Preference.Tabs
{
    /// <summary>
    /// Lógica de interacción para TabSettingsView.xaml
    /// </summary>
    public partial class TabSettingsView : UserControl
    {
        /// <summary>
        /// Code-behind only; bindings come from the view model.
        /// </summary>
        public TabSettingsView()
        {
            InitializeComponent();
        }
    }
}
