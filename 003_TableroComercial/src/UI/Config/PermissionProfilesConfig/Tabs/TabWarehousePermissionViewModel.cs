/*
 * Lists every warehouse available at the current user level, with a checkbox showing whether the
 * chosen profile may use it, plus a "select all" flag. LoaderTab merges the full warehouse list
 * with the profile's stored access records. Each item carries ComprobateCheckCommand so that a
 * single change recomputes the flag, while SelectAllCommand sets every item at once. The save
 * routine copies WarehousesAccessList before writing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Database.BI;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig.Tabs
{
    class TabWarehousePermissionViewModel : ViewModelBase
    {
        private ObservableCollection<SelectItem> _WarehousesAccessList = new ObservableCollection<SelectItem>();
        public ObservableCollection<SelectItem> WarehousesAccessList { get => _WarehousesAccessList; set { _WarehousesAccessList = value; OnPropertyChanged("WarehousesAccessList"); } }

        readonly IStoreRepository storeRepository = new StoreRepository();
        protected readonly IPermissionRepository PermissionRepository = new PermissionRepository();

        bool isSelectedAll = false;
        public bool IsSelectedAll { get => isSelectedAll; set { isSelectedAll = value; OnPropertyChanged(nameof(IsSelectedAll)); } }
        public ICommand SelectAllCommand { get; private set; }
        public ICommand ComprobateCheckCommand { get; private set; }

        public TabWarehousePermissionViewModel()
        {
            SelectAllCommand = new RelayCommand<CheckBox>(ExecuteSelectAllCommand);
            ComprobateCheckCommand = new ViewModelCommand(ExecuteComprobateCheckCommand);
        }

        void ExecuteComprobateCheckCommand(object obj)
        {
            this.ReviewChecksAll();
        }

        void ExecuteSelectAllCommand(CheckBox obj)
        {
            // A missing checkbox or an indeterminate state counts as false, so every warehouse is
            // unticked in that case.
            var isChecked = obj?.IsChecked ?? false;
            foreach (var element in WarehousesAccessList)
            {
                element.IsChecked = isChecked;
            }
        }

        internal async Task LoaderTab(int IDProfileLevel)
        {
            var allWarehouses = await storeRepository.GetStoreAll(RuntimeEnvironment.LevelUser);
            // Records are keyed by warehouse Id. A null result becomes an empty map, and duplicate
            // Ids make ToDictionary throw.
            var registeredWarehousesDictionary = (await PermissionRepository.GetAccessWarehouse(IDProfileLevel))?.ToDictionary(rw => rw.Id) ?? new Dictionary<int, SelectItem>();

            // A warehouse without a stored record defaults to ticked, so a profile with no records
            // starts with full access, while a stored record keeps its own value. Only warehouses
            // returned by GetStoreAll appear, so records for any others are dropped.
            var returnObject =
                allWarehouses.Select(warehouse => new SelectItem()
                    {
                        Id = warehouse.Id,
                        Name = warehouse.Name,
                        IsChecked = registeredWarehousesDictionary.TryGetValue(warehouse.Id, out SelectItem isChecked) ? isChecked.IsChecked : true,
                        OnChangeCheckCommand = ComprobateCheckCommand
                    });
            this.WarehousesAccessList = returnObject != null
                ? new ObservableCollection<SelectItem>(returnObject)
                : new ObservableCollection<SelectItem>();

            ReviewChecksAll();
        }
        /// <summary>
        /// Uses the same AND rule as the report tab, so an empty list leaves IsSelectedAll true.
        /// </summary>
        void ReviewChecksAll()
        {
            bool TempCheck = true;
            foreach (var warehouse in WarehousesAccessList)
            {
                TempCheck = TempCheck && warehouse.IsChecked;
            }
            IsSelectedAll = TempCheck;
        }
    }
}
