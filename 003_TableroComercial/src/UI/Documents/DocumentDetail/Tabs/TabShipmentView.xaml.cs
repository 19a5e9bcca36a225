using System.Windows.Controls;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    /// <summary>
    /// Interaction logic for TabShipmentView.xaml; its DataContext is a TabShipmentViewModel.
    /// </summary>
    public partial class TabShipmentView : UserControl
    {
        public TabShipmentView()
        {
            InitializeComponent();
        }
    }
}
