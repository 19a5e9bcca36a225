/*
 * Code-behind for a WPF user control that, each time its DataContext changes to a
 * GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_ViewModel, gives that view model a
 * reference back to this control through its ViewTeam property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics
{
    /// <summary>
    /// Lógica de interacción para GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_View.xaml
    /// </summary>
    public partial class GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_View : UserControl
    {
        public GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_View()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The "as" cast yields null for a DataContext of any other type, so such contexts
                // are left untouched.
                GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_ViewModel model = this.DataContext as GraphTopAgent_ContrastAmountsUnits_ComparativeExercise_ViewModel;
                if (model != null)
                    model.ViewTeam = this;
            }
        }
    }
}
