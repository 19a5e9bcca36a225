using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig.Tabs
{
    /// <summary>
    /// Lógica de interacción para TabWarehousePermissionView.xaml
    /// </summary>
    public partial class TabWarehousePermissionView : UserControl
    {
        public TabWarehousePermissionView()
        {
            InitializeComponent();
        }
    }
}
