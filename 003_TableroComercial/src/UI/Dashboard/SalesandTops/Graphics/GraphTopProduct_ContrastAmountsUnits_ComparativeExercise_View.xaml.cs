/*
 * Connects the user control to its view model: the XAML subscribes the DataContextChanged handler,
 * and each time the data context becomes a matching view model, the control assigns itself to that
 * view model's ViewTeam property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.SalesandTops.Graphics
{
    /// <summary>
    /// Lógica de interacción para GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_View.xaml
    /// </summary>
    public partial class GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_View : UserControl
    {
        public GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_View()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The as cast gives null for any other data context type, so no assignment happens
                // then; a context cleared to null also leaves an earlier view model's ViewTeam
                // unchanged.
                var dc = this.DataContext as GraphTopProduct_ContrastAmountsUnits_ComparativeExercise_ViewModel;
                if (dc != null)
                    dc.ViewTeam = this;
            }
        }
    }
}
