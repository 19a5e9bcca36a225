/*
 * Whenever the data context changes to a GraphRingTopByViewModel, the code-behind hands this
 * control to that model, so the model can reach the pie chart and progress bar declared in the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics
{
    /// <summary>
    /// Lógica de interacción para GraphRingTopByView.xaml
    /// </summary>
    public partial class GraphRingTopByView : UserControl
    {
        public GraphRingTopByView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                GraphRingTopByViewModel _Model = DataContext as GraphRingTopByViewModel;
                // A data context of any other type is ignored, and nothing here clears the
                // reference held by a previously set model.
                if (_Model != null)
                {
                    _Model.GraphRingTopByView = this;
                }
            }
        }
    }
}
