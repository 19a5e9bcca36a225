using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;

namespace Tablero_Comercial.UI.Documents.DocumentDetail
{
    /// <summary>
    /// Interaction logic for DocumentDetailView.xaml: a modal view of one commercial document, its
    /// header and one tab per part (general, movements, additional info and digital folio,
    /// payments, copies, shipment, user).
    /// </summary>
    public partial class DocumentDetailView : Window
    {
        /// <summary>
        /// The view model starts loading the document at once; permissionExcel enables the export
        /// of the movements tab.
        /// </summary>
        public DocumentDetailView(Window owner, int idDocument, bool permissionExcel)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
            DataContext = new DocumentDetailViewModel(idDocument, permissionExcel);
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
