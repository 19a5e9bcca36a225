/*
 * Backs the settings preferences tab, which holds the report to open on the home screen and a CPU
 * slider value for graphic reports. The constructor builds the report list from the reports the
 * current user may visualize, puts a "(Ninguno)" entry at the front as the default, and sets the
 * slider tick step from the processor count. A parent calls
 * AcquisitionOfExternalLoadOfSecuritiesByParentManager to apply stored preferences 1 and 9. Saving
 * writes both values back one after the other and stops at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Config.Preference.Tabs
{
    class TabSettingsViewModel : ViewModelBase
    {
        public ItemSimpleComboBox ReportOnHomeScreen
        {
            get => _reportOnHomeScreen;
            set
            {
                _reportOnHomeScreen = value;
                OnPropertyChanged(nameof(ReportOnHomeScreen));
            }
        }
        private ItemSimpleComboBox _reportOnHomeScreen;

        public List<ItemSimpleComboBox> ListOfReportsForHomeScreen
        {
            get => _listOfReportsForHomeScreen;
            set
            {
                _listOfReportsForHomeScreen = value;
                OnPropertyChanged(nameof(ListOfReportsForHomeScreen));
            }
        }
        private List<ItemSimpleComboBox> _listOfReportsForHomeScreen;

        public double ValueOfSliderCPU
        {
            get => _valueOfSliderCPU;
            set
            {
                _valueOfSliderCPU = value;
                OnPropertyChanged(nameof(ValueOfSliderCPU));
            }
        }
        private double _valueOfSliderCPU;

        public double TickFrequencySliderCPU
        {
            get => _tickFrequencySliderCPU;
            set
            {
                _tickFrequencySliderCPU = value;
                OnPropertyChanged(nameof(TickFrequencySliderCPU));
            }
        }
        private double _tickFrequencySliderCPU;

        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Método de adquisición de lista de permisos desde la capa visual.
        /// *En el método adquirimos los componentes registrados en la lista externa
        /// y aplicamos los toggles a cada componente establecido.
        /// </summary>
        /// <param name="listOfPreferences">Lista de permisos cargada.</param>
        public void AcquisitionOfExternalLoadOfSecuritiesByParentManager(List<PreferenciasValue> listOfPreferences)
        {
            #region Agregando permiso Preferencia de reporte como pantalla de inicio

            //Como hay asignado un valor por defecto en el constructor de la clase,
            //este permiso solo asignará a la lista de reportes el itempreference
            //el cual se carga desde las preferencias del usuario gestor o padre.
            ReportOnHomeScreen = ListOfReportsForHomeScreen?
                .Where(x => listOfPreferences?.Where(p => p.IdPreference == 1).FirstOrDefault() is PreferenciasValue tempPreference
                    && int.TryParse(tempPreference.Value, out int id) && x.ID.Equals(id)).FirstOrDefault();

            // The predicate above looks up the first preference 1 again for every list item and
            // keeps the item whose ID equals its numeric value. A missing, non-numeric or unknown
            // value yields null, and this fallback then picks the first item, "(Ninguno)" with ID
            // 0.
            if (ReportOnHomeScreen is null)
            {
                ReportOnHomeScreen = ListOfReportsForHomeScreen?.FirstOrDefault();
            }

            #endregion

            #region Valor actual de eficiencia del procesador para reportes gráficos

            // Preference 9 is parsed straight into the backing field, skipping the setter, so the
            // change notification is raised by hand below. Parsing uses the current culture, as
            // does the ToString used when saving, so a value such as 37.5 round-trips under the
            // same culture settings.
            if (listOfPreferences?.Where(p => p.IdPreference == 9).FirstOrDefault() is PreferenciasValue ext)
            {
                if (double.TryParse(ext.Value, out _valueOfSliderCPU))
                {
                    OnPropertyChanged(nameof(ValueOfSliderCPU));
                }
            }

            #endregion

        }
        private readonly IPreferenceRepository _preferenceRepository = new PreferenceRepository();
        public TabSettingsViewModel()
        {
            SaveCommand = new ViewModelCommandAsync(ExecuteSaveCommandAsync, CanSaveCommand);
            LoadInitialsResources();
        }
        private bool CanSaveCommand(object obj)
        {
            // Save needs a slider value that is a number and not negative, plus a selected home
            // screen report from a non-empty list.
            if (!double.IsNaN(ValueOfSliderCPU) && ValueOfSliderCPU >= 0)
            {
                if (ListOfReportsForHomeScreen?.Any() == true)
                {
                    return ReportOnHomeScreen is not null;
                }
            }

            return false;
        }
        private void LoadInitialsResources()
        {
            ValueOfSliderCPU = 0;
            // The division is done on integers before conversion to double, so 8 processors give a
            // step of 12 and 3 processors give 33, not 12.5 or 33.33.
            TickFrequencySliderCPU = 100 / Environment.ProcessorCount;

            new Authorization();

            // Only reports that have a Visualize permission entry set to true are offered; a
            // report without that entry, or with it set to false, is dropped.
            ListOfReportsForHomeScreen = Authorization
                .ListAllReportPermissions()
                .Where(x => Authorization.GetReportInInterface(x.Id).PropsPermission.TryGetValue(UserPermissions.Visualize, out bool tValue) && tValue)
                .Select(x => new ItemSimpleComboBox()
                {
                    ID = x.Id,
                    Description = x.Description
                }).ToList();

            // The "(Ninguno)" entry with ID 0 goes first, so the list is never empty, and saving
            // with it selected stores "0" as the home screen report.
            ListOfReportsForHomeScreen.Insert(0, new ItemSimpleComboBox()
            {
                ID = 0,
                Description = "(Ninguno)"
            });

            //Predeterminando la preferencia de pantalla principal como ninguno (0)...
            ReportOnHomeScreen = ListOfReportsForHomeScreen?.FirstOrDefault();
        }


        /// <summary>
        /// Bandera de anomalia externa en la gestión de registro de preferencias en la pestaña de configuración, 
        /// recomendable consultar antes de dar una acción estrictamente relacional con el proceso sin evitarlo.
        /// </summary>
        public bool IsErrorThrow { get; private set; }
        public async Task ExecuteSaveCommandAsync(object arg)
        {
            // Reset on every run so the flag reflects only this save.
            IsErrorThrow = false;

            // The two inserts run one after another on the thread pool. If the home screen insert
            // returns false, the method shows the error and returns, so preference 9 is not
            // written.
            if (!await Task.Run(() =>
            {
                return _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
                {
                    IdPreference = 1,
                    IdReport = 0,
                    IdUser = RuntimeEnvironment.IdUser,
                    Value = ReportOnHomeScreen.ID.ToString()
                });
            }))
            {
                IsErrorThrow = true;

                MessageBox.Show("Hubo un error en el proceso de registro de preferencias en la pestaña de configuración, por favor intente de nuevo",
                "Error de insercción",
                MessageBoxButton.OK,
                MessageBoxImage.Error);

                return;
            }

            // Saves the slider value as text in the current culture, the same form the loading
            // code parses back.
            if (!await Task.Run(() =>
            {
                return _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
                {
                    IdPreference = 9,
                    IdReport = 0,
                    IdUser = RuntimeEnvironment.IdUser,
                    Value = ValueOfSliderCPU.ToString()
                });
            }))
            {
                IsErrorThrow = true;

                MessageBox.Show("Hubo un error en el proceso de registro de preferencias en la pestaña de configuración, por favor intente de nuevo",
                "Error de insercción",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            }
        }
    }
}
