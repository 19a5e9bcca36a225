/*
 * Code-behind for a user control that, whenever its DataContext becomes a
 * GraphDebtorCustomersViewModel, hands itself to that view model through its
 * GraphDebtorCustomersView property and ignores any other context.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators.Graphics
{
    /// <summary>
    /// Lógica de interacción para GraphDebtorCustomersView.xaml
    /// </summary>
    public partial class GraphDebtorCustomersView : UserControl
    {
        public GraphDebtorCustomersView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                GraphDebtorCustomersViewModel graphDebtorCustomersViewModel = DataContext as GraphDebtorCustomersViewModel;
                if (graphDebtorCustomersViewModel != null)
                {
                    graphDebtorCustomersViewModel.GraphDebtorCustomersView = this;
                }
            }
        }
    }
}
