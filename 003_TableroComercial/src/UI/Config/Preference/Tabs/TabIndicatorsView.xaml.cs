using System.Windows.Controls;

namespace Tablero_Comercial.UI.Config.Preference.Tabs
{
    /// <summary>
    /// Lógica de interacción para TabIndicatorsView.xaml
    /// </summary>
    public partial class TabIndicatorsView : UserControl
    {
        /// <summary>
        /// Code-behind only; bindings come from the view model.
        /// </summary>
        public TabIndicatorsView()
        {
            InitializeComponent();
        }
    }
}
