/*
 * When the control loads, it stores itself on its view model as ViewOnDataTemplate, which lets the
 * PDF export reach the CartesianChart rendered on screen.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Sales.SalesByWarehouse.Graph
{
    /// <summary>
    /// Interaction logic for Graph_TopProductByStore_View.xaml
    /// </summary>
    public partial class Graph_TopProductByStore_View : UserControl
    {
        public Graph_TopProductByStore_View()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((Graph_TopProductByStore_ViewModel)this.DataContext).ViewOnDataTemplate = (Graph_TopProductByStore_View)sender;
        }
    }
}
