/*
 * Hosts a chart and progress bar, and each time the data context becomes the matching view model,
 * hands that view model a reference to this control so it can reach the control's named elements
 * directly.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics
{
    public partial class GraphTopCustomer_ContrastAmountsUnits_ComparativeExercise_View : UserControl
    {
        public GraphTopCustomer_ContrastAmountsUnits_ComparativeExercise_View()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // The as-cast yields null for any other context type, so such a context assigns
                // nothing and any earlier view model keeps its reference.
                GraphTopCustomer_ContrastAmountUnits_ComparativeExercise_ViewModel viewModel = DataContext as GraphTopCustomer_ContrastAmountUnits_ComparativeExercise_ViewModel;
                if (viewModel != null)
                {
                    viewModel.ViewTeam = this;
                }
            }
        }
    }
}
