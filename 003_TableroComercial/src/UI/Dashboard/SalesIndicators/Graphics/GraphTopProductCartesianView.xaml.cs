/*
 * Code-behind for the chart panel: whenever its data context becomes a
 * GraphTopProductCartesianViewModel, the control stores itself on that view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.SalesIndicators.Graphics
{
    
    public partial class GraphTopProductCartesianView : UserControl
    {
        public GraphTopProductCartesianView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // Other data context types are ignored, and a cleared (null) context leaves the
                // previous view model still holding this control.
                if (DataContext is GraphTopProductCartesianViewModel model)
                {
                    model.GraphTopProductCartesianView = this;
                }
            }
        }
    }
}
