/*
 * Code-behind for a user control that gives its view model, whenever one is set as the data
 * context, a reference back to this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics
{
    /// <summary>
    /// Interaction logic for GraphInteractiveTopSalesByView.xaml
    /// </summary>
    public partial class GraphInteractiveTopSalesByView : UserControl
    {
        public GraphInteractiveTopSalesByView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // Any other data context type casts to null and is skipped. Clearing the context
                // does not reset the earlier view model's reference.
                var dataContextChartInteractiveTopSales = DataContext as GraphInteractiveTopSalesByViewModel;

                if (dataContextChartInteractiveTopSales != null)
                    dataContextChartInteractiveTopSales.GraphInteractiveTopSalesByView = this;
            }
        }
    }
}
