using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Collection.CollectionStatus
{
    /// <summary>
    /// Interaction logic for ReportCollectionStatusView.xaml: the collection-forecast dialog
    /// (cut-off date, band width, customer range, concepts and customer classifiers, export).
    /// </summary>
    public partial class ReportCollectionStatusView : Window
    {
        /// <summary>
        /// First opening: a new view model loads concepts and classifiers.
        /// </summary>
        internal ReportCollectionStatusView(Window owner)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
            DataContext = new ReportCollectionStatusViewModel(this);
        }

        /// <summary>
        /// Reopening after the previous window closed: the same view model, so the user's filters
        /// are kept, now tied to this window.
        /// </summary>
        internal ReportCollectionStatusView(Window owner, ReportCollectionStatusViewModel viewModel)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
            viewModel.WinTeam = this;
            DataContext = viewModel;
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
