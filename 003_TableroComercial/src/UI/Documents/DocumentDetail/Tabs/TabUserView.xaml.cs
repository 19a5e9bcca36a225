using System.Windows.Controls;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    /// <summary>
    /// Interaction logic for TabUserView.xaml; its DataContext is a TabUserViewModel.
    /// </summary>
    public partial class TabUserView : UserControl
    {
        public TabUserView()
        {
            InitializeComponent();
        }
    }
}
