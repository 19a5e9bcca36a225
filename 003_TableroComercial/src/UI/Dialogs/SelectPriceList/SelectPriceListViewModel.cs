/*
 * Holds the editable list of price items and a Save command that closes the window passed as
 * parameter with a true result.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Dialogs.SelectPriceList
{
    internal class SelectPriceListViewModel : ViewModelBase
    {
        ObservableCollection<SelectItem> _CollectionOf_Prices = new ObservableCollection<SelectItem>();

        public ObservableCollection<SelectItem> CollectionOf_Prices { get => _CollectionOf_Prices;
            set { _CollectionOf_Prices = value; OnPropertyChanged(); }
        }

        public ICommand SaveCommand { get; protected set; }

        public SelectPriceListViewModel(System.Collections.Generic.IEnumerable<SelectItem> ElementsInView) : this()
        {
            // Builds a new collection over the same item objects, so edits to an item show in the
            // view's CollectionOf_Prices, while adding or removing entries here would not.
            CollectionOf_Prices = new ObservableCollection<SelectItem>(ElementsInView);
        }

        public SelectPriceListViewModel()
        {
            SaveCommand = new ViewModelCommand(ExecuteSaveCommand, CanSaveCommand);
        }

        /// <summary>
        /// Save needs at least one item and a Window parameter.
        /// </summary>
        private bool CanSaveCommand(object obj) => (CollectionOf_Prices?.Any() ?? false) && obj is Window;

        private void ExecuteSaveCommand(object obj)
        {
            (obj as Window).DialogResult = true;
        }
    }
}
