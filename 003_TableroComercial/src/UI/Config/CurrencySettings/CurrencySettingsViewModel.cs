/*
 * Lets the user pick a currency from a repository list and choose whether to use the system
 * currency, then saves both and reloads the active currency. The constructor starts loading
 * without awaiting it, so the list, the first-item selection and the check box are filled in
 * later. Until the list is non-empty and an item is selected, the save command's guard returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using System.Windows;

namespace Tablero_Comercial.UI.Config.CurrencySettings
{
    class CurrencySettingsViewModel : ViewModelBase
    {
        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set { _IsChecked = value; OnPropertyChanged("IsChecked");}
        }

        private List<Entities.Domain.Search> _CollectionOf_Currency;
        public List<Entities.Domain.Search> CollectionOf_Currency
        {
            get { return _CollectionOf_Currency; }
            set { _CollectionOf_Currency = value; OnPropertyChanged("CollectionOf_Currency"); }
        }

        private Entities.Domain.Search _ItemOf_Currency;
        public Entities.Domain.Search ItemOf_Currency
        {
            get { return _ItemOf_Currency; }
            set { _ItemOf_Currency = value; OnPropertyChanged("ItemOf_Currency"); }
        }

        public System.Windows.Input.ICommand SaveCommand { get; protected set; }

        readonly ICurrencyRepository _currencyRepository = new CurrencyRepository();

        public CurrencySettingsViewModel()
        {
            SaveCommand = new ViewModelCommand(ExecuteSaveCommand, CanSaveCommand);
            load();
        }

        private async void load()
        {
            CollectionOf_Currency = await _currencyRepository.GetListCurrent();
            // Null when the list is null or empty, which keeps CanSaveCommand false.
            ItemOf_Currency = CollectionOf_Currency?.FirstOrDefault();
            IsChecked = RuntimeEnvironment.UseSystemCurrency;
        }

        private bool CanSaveCommand(object obj)
        {
            // A null or empty list gives false, so saving cannot run before loading finishes or
            // when the repository returns nothing.
            return (CollectionOf_Currency?.Any() ?? false) && ItemOf_Currency != null;
        }

        private async void ExecuteSaveCommand(object obj)
        {
            // The reload call runs even when the save reports failure. Success needs both calls to
            // return true; otherwise the error dialog below is shown.
            bool isSaved = await _currencyRepository.InsertUpdateCurrency(ItemOf_Currency.Id, IsChecked);
            bool isReloaded = await _currencyRepository.GetCurrent();

            if(isSaved && isReloaded)
            {
                MessageBox.Show("Los cambios se guardaron y actualizaron correctamente", "Confirmación al Guardar", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            MessageBox.Show("No se pudieron guardar los cambios a base de datos o recuperar los cambios una vez actualizados", "Error al Guardar", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
