/*
 * Opens the sorter dialog on a clone of the caller's Classification, so the caller's original is
 * untouched and the edited copy is read from ClassificationResponse after a true result.
 */
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Dialogs.SelectSorter
{
    /// <summary>
    /// Interaction logic for SelectSorterView.xaml
    /// </summary>
    public partial class SelectSorterView : Window
    {
        internal Classification ClassificationResponse = new Classification();

        public SelectSorterView()
        {
            InitializeComponent();
            DataContext = new SelectSorterViewModel();
        }

        /// <summary>
        /// this() has already set a view model over an empty Classification; it is replaced here by
        /// one built on the clone.
        /// </summary>
        internal SelectSorterView(Window pOwner, Classification classification) : this()
        {
            this.TryToAssignOwner(pOwner);
            ClassificationResponse = (Classification)classification.Clone();
            DataContext = new SelectSorterViewModel(ClassificationResponse);
        }

        public void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
