/*
 * Ties the chart view to a GraphVCUViewModel: when a data context of that type arrives, the view
 * hands itself to it through ViewTeam, and right-clicking legend text passes that text to
 * ExchangerVCU.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics
{
    public partial class GraphVCU_View : UserControl
    {
        public GraphVCU_View() { InitializeComponent(); }

        #region Event
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
                if (DataContext is GraphVCUViewModel cvm)
                    cvm.ViewTeam = this;
        }
        private async void DefaultLegendVCU_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a right-click that lands directly on a TextBlock is forwarded; a hit on any
            // other legend element does nothing.
            if (e.OriginalSource != null && DataContext != null)
                if (e.OriginalSource is TextBlock tb)
                    if (DataContext is GraphVCUViewModel vm) await vm.ExchangerVCU(tb.Text);
        }
        #endregion
    }
}
