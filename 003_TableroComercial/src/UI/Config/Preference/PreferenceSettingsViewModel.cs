using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.UI.Config.Preference.Tabs;

namespace Tablero_Comercial.UI.Config.Preference
{
    /// <summary>
    /// Parent manager of the preference tabs: it reads the user's preference rows once and hands
    /// them to each tab; each tab saves its own rows. When the window closes the rows are read
    /// again into the settings and the totals styles, so saved changes apply without a new login.
    /// </summary>
    class PreferenceSettingsViewModel : ViewModelBase
    {
        public TabSettingsViewModel TabSettings { get; } = new TabSettingsViewModel();
        public TabIndicatorsViewModel TabIndicators { get; } = new TabIndicatorsViewModel();
        public TabTotalsViewModel TabTotals { get; } = new TabTotalsViewModel();

        private readonly IPreferenceRepository _preferenceRepository = new PreferenceRepository();

        public PreferenceSettingsViewModel()
        {
            load();
        }

        /// <summary>
        /// Same rule as UsePreferenceController: a user with no rows sees the defaults stored under
        /// user id 0.
        /// </summary>
        private async void load()
        {
            var listOfPreferences = await _preferenceRepository.GetPreferenciasBy(RuntimeEnvironment.IdUser);
            if (listOfPreferences?.Any() != true)
            {
                listOfPreferences = await _preferenceRepository.GetPreferenciasBy(0);
            }
            TabSettings.AcquisitionOfExternalLoadOfSecuritiesByParentManager(listOfPreferences);
            TabIndicators.AcquisitionOfExternalLoadOfSecuritiesByParentManager(listOfPreferences);
            TabTotals.AcquisitionOfExternalLoadOfSecuritiesByParentManager(listOfPreferences);
        }

        /// <summary>
        /// Runs the login's order: rows from the database, then the settings, then the styles (on
        /// the UI thread).
        /// </summary>
        internal async Task ApplyPreferences()
        {
            var pController = new UsePreferenceController();
            await pController.LoadPreferencesFromDataBase(RuntimeEnvironment.IdUser);
            await pController.LoadPreferencesInSettingsFile();
            await pController.SetPreferenceStyles();
        }
    }
}
