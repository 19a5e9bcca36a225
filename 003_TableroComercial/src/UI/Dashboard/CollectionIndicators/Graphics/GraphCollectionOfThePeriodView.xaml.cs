/*
 * Code-behind for a WPF user control that hands a reference to itself to its view model whenever
 * its data context becomes a GraphCollectionOfThePeriodViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators.Graphics
{
    /// <summary>
    /// Lógica de interacción para GraphCollectionOfThePeriodView.xaml
    /// </summary>
    public partial class GraphCollectionOfThePeriodView : UserControl
    {
        public GraphCollectionOfThePeriodView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // Any other data context type, or null, assigns nothing, and a view model set
                // earlier keeps its reference to this control because it is never cleared here.
                if (DataContext is GraphCollectionOfThePeriodViewModel viewContext)
                {
                    viewContext.GraphCollectionOfThePeriodView = this;
                }
            }
        }
    }
}
