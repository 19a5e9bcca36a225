using System.Windows.Controls;

namespace Tablero_Comercial.UI.Components.DynamicTotalBar
{
    /// <summary>
    /// Lógica de interacción para DynamicTotalBarView.xaml; its DataContext is a
    /// DynamicTotalBarViewModel.
    /// </summary>
    public partial class DynamicTotalBarView : UserControl
    {
        public DynamicTotalBarView()
        {
            InitializeComponent();
        }
    }
}
