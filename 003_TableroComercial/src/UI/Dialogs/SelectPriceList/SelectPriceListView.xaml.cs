/*
 * Opens the price list dialog on copies of the caller's items. Each SelectItem is cloned into
 * CollectionOf_Prices, which the view model then wraps, so changes made in the dialog stay off the
 * caller's originals until the caller reads this collection back.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Dialogs.SelectPriceList
{
    /// <summary>
    /// Lógica de interacción para SelectPriceListView.xaml
    /// </summary>
    public partial class SelectPriceListView : Window
    {

        internal ObservableCollection<SelectItem> CollectionOf_Prices;

        private SelectPriceListView(Window pOwner)
        {
            this.TryToAssignOwner(pOwner);
            InitializeComponent();
        }
        internal SelectPriceListView(Window Owner, System.Collections.Generic.IEnumerable<SelectItem> ElementsFromReportView) : this(Owner)
        {
            CollectionOf_Prices = new ObservableCollection<SelectItem>(ElementsFromReportView.Select(x => (SelectItem)x.Clone()));
            DataContext = new SelectPriceListViewModel(CollectionOf_Prices);
        }
    }
}
