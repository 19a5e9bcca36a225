/*
 * Drives the profile permission screen: a search box picks a profile, LoadDataProfile fills the
 * report, access and warehouse tabs, and SaveCommand writes every checkbox back. Loading runs the
 * profile evaluation first, then feeds one permission list to the report and access tabs and lets
 * the warehouse tab query its own data. Saving walks the three tabs in order, retries each record
 * and counts those that never stored, then shows the outcome in one message. The view edits the
 * tab view models in place, and the save copies their lists on the UI thread before writing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Database.BI;
using Tablero_Comercial.UI.Components.SearchAproximation;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig.Content
{
    class ContentPermissionProfilesConfigViewModel : ViewModelBase
    {
        private SearchAproximationSingleViewModel _searchAproxContext;
        public SearchAproximationSingleViewModel SearchAproxContext
        {
            get => _searchAproxContext;
            set
            {
                _searchAproxContext = value;
                OnPropertyChanged(nameof(SearchAproxContext));
            }
        }

        private Tabs.TabReportPermissionViewModel _tabReportPermission = new Tabs.TabReportPermissionViewModel();
        public Tabs.TabReportPermissionViewModel TabReportPermission { get => _tabReportPermission; set { _tabReportPermission = value; OnPropertyChanged("TabReportPermission"); } }

        private Tabs.TabAccessPermissionViewModel _tabAccessPermission = new Tabs.TabAccessPermissionViewModel();
        public Tabs.TabAccessPermissionViewModel TabAccessPermission { get => _tabAccessPermission; set { _tabAccessPermission = value; OnPropertyChanged("TabAccessPermission"); } }


        private Tabs.TabWarehousePermissionViewModel _tabWarehousePermission = new Tabs.TabWarehousePermissionViewModel();
        public Tabs.TabWarehousePermissionViewModel TabWarehousePermission { get => _tabWarehousePermission; set { _tabWarehousePermission = value; OnPropertyChanged("TabWarehousePermission"); } }

        public ICommand SaveCommand { get; protected set; }

        async void LoadDataProfile(Search searchSelect)
        {
            // A cleared selection gives 0 and the placeholder search uses -1; both fall into the
            // branch that empties the tabs.
            int IDProfileLevel = (searchSelect?.Id) ?? 0;

            if (IDProfileLevel > 0)
            {
                //Primero que todo debo revisar si el perfil sigue existiendo en base de datos, en caso de que el perfil que esté almacenado en el archivo perfil.json
                // no exista, procederé a asignar el perfil que exista para ese usuario según su nivel, esto es solamente si el admin manejó los perfiles y eliminó
                // uno o varios perfiles
                Authorization authorization = new Authorization();
                // This is awaited before permissions are read, so the profile evaluation finishes
                // first.
                await authorization.EvaluateProfileAndUpdate(IDProfileLevel);

                //Si ya tengo en la aplicación el perfil válido y existente en base de datos, y ese perfil existe, se procederá a buscar sus permisos
                var PermissionsList = await PermissionRepository.GetPermisos(IDProfileLevel);
                // Both tabs receive the same list; the report tab keeps only rows with a nonzero
                // report Id.
                TabReportPermission.LoaderTab(PermissionsList);
                TabAccessPermission.LoaderTab(PermissionsList);

                // The warehouse tab loads from its own repositories, so it only needs the profile
                // Id.
                await TabWarehousePermission.LoaderTab(IDProfileLevel);
            }
            else
            {
                // Clearing in place keeps the bound collections, so the views empty without any
                // list being replaced.
                TabReportPermission.ReportList.Clear();
                TabAccessPermission.AccessList.Clear();
                TabWarehousePermission.WarehousesAccessList.Clear();
            }
        }

        protected readonly IPermissionRepository PermissionRepository = new PermissionRepository();
        protected readonly IStoreRepository storeRepository = new StoreRepository();

        /// <summary>
        /// The search starts on a placeholder with Id -1, which canSave rejects until a real
        /// profile is picked. The predicate handed over is true for every element except Id 1, and
        /// LoadDataProfile is passed as the action for a chosen Search.
        /// </summary>
        public ContentPermissionProfilesConfigViewModel()
        {
            //Propiedades del objeto de búsqueda
            SearchAproxContext = new SearchAproximationSingleViewModel(
                new PermissionRepository(),
                new Search
                {
                    Id = -1,
                    Code = "",
                    Name = ""
                },
                element => element.Id != 1,
                LoadDataProfile);

            // Replaces the instance from the field initializer; the search context keeps its own
            // separate repository.
            PermissionRepository = new PermissionRepository();
            SaveCommand = new ViewModelCommand(ExecuteSaveCommand, canSave);
        }

        /// <summary>
        /// Returns true only when all three tab lists and the repository exist and the selected
        /// profile has an Id of 0 or more. A null selection makes the lifted comparison false, and
        /// the -1 placeholder fails as well.
        /// </summary>
        bool canSave(object obj)
        {
            if (TabReportPermission?.ReportList != null)
                if (TabAccessPermission?.AccessList != null)
                    if (TabWarehousePermission?.WarehousesAccessList != null)
                        if (PermissionRepository != null)
                            if (SearchAproxContext?.SearchSelect?.Id >= 0)
                                return true;
            return false;
        }

        //Guardar estos permisos en bd
        async void ExecuteSaveCommand(object obj)
        {
            Button button = (Button)obj;
            // The button stays disabled for the whole save, so a second click cannot start an
            // overlapping save.
            button.IsEnabled = false;
            // The Id is read on the UI thread before the background work starts, so the whole save
            // uses one profile Id.
            int IDProfileLevel = SearchAproxContext.SearchSelect.Id;
            // Counts records that still failed after all retries. An exception stops the remaining
            // saves and raises the count to at least 1; for example, two failures followed by an
            // exception leave 2.
            int Error = 0;
            // The lists are copied on the UI thread so a profile change during the save cannot
            // alter what is being written.
            var reportItems = TabReportPermission.ReportList.Select(r => new { Report = r, Permissions = r.PermissionsIndOfReportByPerfil.ToList() }).ToList();
            var accessItems = TabAccessPermission.AccessList.ToList();
            var warehouseItems = TabWarehousePermission.WarehousesAccessList.ToList();
            // The saves run on a thread-pool thread so the window stays responsive. After the
            // await, the code continues on the UI thread, where MessageBox and the button can be
            // used.
            await Task.Run(async () => {

                try
                {
                    //Proceder a guardar los permisos de los reportes
                    int intent;
                    bool result2;
                    // Writes one record per report and permission pair, storing the Check value
                    // whether it is ticked or not.
                    foreach (var reportEntry in reportItems)
                    {
                        var itemRWP = reportEntry.Report;
                        foreach (var itemDP in reportEntry.Permissions)
                        {
                            intent = 0;
                            result2 = false;
                            // Each record gets at most six attempts: after a failed call, ++intent
                            // reaches 1 through 5 and the loop repeats, and it stops once ++intent
                            // gives 6 or a call returns true. Only a record that fails every
                            // attempt counts as an error.
                            do
                            {
                                //Procedo a guardar los permisos de los reportes, ya sea para un reporte en específico, o para los permisos
                                result2 = await PermissionRepository.InsertAccess(new BIAccess()
                                {
                                    IdProfile = IDProfileLevel,
                                    IdReport = itemRWP.Id,
                                    IdPermission = itemDP.IdPermission,
                                    Access = itemDP.Check
                                });
                            } while (++intent <= 5 && !result2);
                            if (!result2)
                            {
                                Error++;
                            }
                        }
                    }

                    //Proceder a guardar los espacios de permisos generales, como Página "Tablero de Comando", "Tablero de Ruta", etc.
                    foreach (var itemGP in accessItems)
                    {
                        // General accesses are stored with IdReport 0, the value the report tab's
                        // LoaderTab skips, so they never appear as reports.
                        intent = 0;
                        result2 = false;
                        do
                        {
                            result2 = await PermissionRepository.InsertAccess(new BIAccess
                            {
                                IdProfile = IDProfileLevel,
                                IdReport = 0,
                                IdPermission = itemGP.IdPermission,
                                Access = itemGP.Check
                            });
                        } while (++intent <= 5 && !result2);
                        if (!result2)
                        {
                            Error++;
                        }
                    }

                    //Proceder a guardar los permisos de los almacenes
                    foreach (var item in warehouseItems)
                    {
                        intent = 0;
                        result2 = false;
                        do
                        {
                            // Warehouse access is written as 1 or 0.
                            result2 = await PermissionRepository.InsertUpdateAccessWarehouse(new BIalmacenAcceso()
                            {
                                IdProfile = IDProfileLevel,
                                IdWarehouse = item.Id,
                                Access = ((bool)item.IsChecked) ? 1 : 0
                            });
                        } while (++intent <= 5 && !result2);
                        if (!result2)
                        {
                            Error++;
                        }
                    }
                }
                catch (Exception)
                {
                    //Primero que todo, asumo que si el programa está crasheando, forzosamente está dando un error en alguna línea del código, por eso atrapo al Error.
                    Error = (Error == 0) ? Error + 1 : Error;
                }
            });

            //Si con los ciclos iterativos se devuelve alguna guardada con error, muestro un mensaje que no se pudo guardar bien.
            if (Error > 0)
            {
                //Algún tipo de error, mostrar que unos registros "No fueron guardados", esto podría provocar que unos permisos se hayan limpiado y otros no.
                MessageBox.Show("Algunos elementos no pudieron ser guardados o actualizados, esto podría generar que algunos permisos se actualizaran y otros no, intentar nuevamente", "Permisos No Modificados", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                //Mostrar el mensaje de éxito
                MessageBox.Show("Cambios realizados correctamente", "Permisos Modificados", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // The button is re-enabled on both outcomes, once the user closes the modal message.
            button.IsEnabled = true;
        }
    }
}
