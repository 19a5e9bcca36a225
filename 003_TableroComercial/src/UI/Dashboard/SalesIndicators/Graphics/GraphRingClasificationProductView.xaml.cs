/*
 * Code-behind for a WPF user control that hands itself to its data context whenever that context
 * becomes a GraphRingClasificationProductViewModel.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics {
    /// <summary>
    /// Interaction logic for GraphRingClasificationProductView.xaml
    /// </summary>
    public partial class GraphRingClasificationProductView : UserControl {
        public GraphRingClasificationProductView() {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(
            object sender, 
            DependencyPropertyChangedEventArgs e) {
            if (this.DataContext != null) {
                // The as cast yields null for any other context type, so only this view model
                // receives the back-reference, and other contexts are ignored.
                GraphRingClasificationProductViewModel _dataContex = this.DataContext as GraphRingClasificationProductViewModel;
                if (_dataContex != null) {
                    _dataContex.GraphRingClasificationProductView = this;
                }
            }
        }
    }
}
