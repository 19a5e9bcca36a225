/*
 * Loads a user's preference rows and turns them into application settings and text styles.
 * LoadPreferencesFromDataBase must finish first, because LoadPreferencesInSettingsFile reads the
 * list it fills and does nothing while that list is null or empty. SetPreferenceStyles then builds
 * styles from the Settings.Default values that the second step wrote, so it belongs last. Each
 * preference is looked up by numeric id, parsed, and copied only when parsing and any range or
 * lookup check succeed; otherwise the setting keeps whatever value it already had.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.Domain.UseCases
{
    internal class UsePreferenceController
    {
        private readonly IPreferenceRepository _preferenceRepository = new PreferenceRepository();
        /// <summary>
        /// Stays null until LoadPreferencesFromDataBase runs, and can still be null or empty
        /// afterwards if both repository queries return nothing.
        /// </summary>
        private List<PreferenciasValue>? ListOfPreferences;
        /// <summary>
        /// Translates the stored integer weight code into a WPF FontWeight, for example "1" becomes
        /// SemiBold. Any other code fails TryGetValue, and the weight setting is then left as it
        /// was.
        /// </summary>
        private Dictionary<int, FontWeight> _dictionaryWeightsFont = new Dictionary<int, FontWeight>
        {
            { 0, FontWeights.Normal },
            { 1, FontWeights.SemiBold },
            { 2, FontWeights.Bold }
        };
        /// <summary>
        /// Runs on the thread pool. When the user has no rows (a null or empty result), it loads
        /// the rows stored under id 0 instead, so a user with no preferences of their own gets that
        /// set.
        /// </summary>
        internal Task LoadPreferencesFromDataBase(int idUser) => Task.Run(async () =>
        {
            ListOfPreferences = await _preferenceRepository.GetPreferenciasBy(idUser);
            if (ListOfPreferences?.Any() != true)
            {
                ListOfPreferences = await _preferenceRepository.GetPreferenciasBy(0);
            }
        }
        );
        /// <summary>
        /// Returns an already completed task without touching settings when no preferences are
        /// loaded.
        /// </summary>
        internal Task LoadPreferencesInSettingsFile()
        {
            if (ListOfPreferences?.Any() == true)
            {
                return Task.Run(() =>
                {
                    // This lookup and the next one match both the preference id and the report id,
                    // while the later ones match only the preference id, so there a row from any
                    // report counts. FirstOrDefault keeps the first match in list order when
                    // duplicates exist.
                    var rangeGraphicPercentage = ListOfPreferences?.Where(p => p.IdPreference == 8 && p.IdReport == 18)?.FirstOrDefault();
                    // int.TryParse uses the current culture, and non-numeric text leaves the
                    // setting unchanged.
                    if (rangeGraphicPercentage is not null && int.TryParse(rangeGraphicPercentage.Value, out int valueRangeGraphicPercentage))
                    {
                        Settings.Default.Preference_CollectionIndicators_Range = valueRangeGraphicPercentage;
                    }
                    var rangeGraphicSales = ListOfPreferences?.Where(p => p.IdPreference == 2 && p.IdReport == 17)?.FirstOrDefault();
                    if (rangeGraphicSales is not null && int.TryParse(rangeGraphicSales.Value, out int valueRangeGraphicSales))
                    {
                        Settings.Default.Preference_SalesIndicators_Range = valueRangeGraphicSales;
                    }

                    var rangeInclude = ListOfPreferences?.Where(p => p.IdPreference == 3)?.FirstOrDefault();
                    if (rangeInclude is not null && int.TryParse(rangeInclude.Value, out int valueRange))
                    {
                        Settings.Default.Preference_SalesIndicators_Classifier = valueRange;
                    }

                    // title total
                    var titleFontSize = ListOfPreferences?.Where(p => p.IdPreference == 4)?.FirstOrDefault();
                    // The size must parse as a double under the current culture and be positive.
                    // "0" and "-3" are both ignored.
                    if (titleFontSize is not null && double.TryParse(titleFontSize.Value, out double titleFontSizeValue) && titleFontSizeValue > 0)
                    {
                        Settings.Default.Preference_Global_TitleFontSize = titleFontSizeValue;
                    }

                    var titleFontWeight = ListOfPreferences?.Where(p => p.IdPreference == 5)?.FirstOrDefault();
                    // The weight needs a numeric code that is also a dictionary key: "2" sets
                    // Bold, while "3" parses but is skipped.
                    if (titleFontWeight is not null && int.TryParse(titleFontWeight.Value, out int titleFontWeightValue) && _dictionaryWeightsFont.TryGetValue(titleFontWeightValue, out FontWeight titleFontWeightValueF))
                    {
                        Settings.Default.Preference_Global_TitleFontWeight = titleFontWeightValueF;
                    }

                    // value total
                    var valueFontSize = ListOfPreferences?.Where(p => p.IdPreference == 6)?.FirstOrDefault();
                    if (valueFontSize is not null && double.TryParse(valueFontSize.Value, out double valueFontSizeValue) && valueFontSizeValue > 0)
                    {
                        Settings.Default.Preference_Global_ValueFontSize = valueFontSizeValue;
                    }

                    var valueFontWeight = ListOfPreferences?.Where(p => p.IdPreference == 7)?.FirstOrDefault();
                    if (valueFontWeight is not null && int.TryParse(valueFontWeight.Value, out int valueFontWeightValue) && _dictionaryWeightsFont.TryGetValue(valueFontWeightValue, out FontWeight valueFontWeightValueF))
                    {
                        Settings.Default.Preference_Global_ValueFontWeight = valueFontWeightValueF;
                    }

                    var percentageOfDegreeOfParallelismInProcessor = ListOfPreferences?.Where(p => p.IdPreference == 9)?.FirstOrDefault();
                    // Unlike the font sizes, this value has no range check, so any parseable
                    // double, including a negative one, is stored.
                    if (percentageOfDegreeOfParallelismInProcessor is not null && double.TryParse(percentageOfDegreeOfParallelismInProcessor.Value, out double percentageOfDegreeOfParallelismInProcessorValue))
                    {
                        Settings.Default.Preference_Global_PercentageOfDegreeOfParallelismInProcessor = percentageOfDegreeOfParallelismInProcessorValue;
                    }

                    var reportOnHomeScreen = ListOfPreferences?.Where(p => p.IdPreference == 1)?.FirstOrDefault();
                    if (reportOnHomeScreen is not null && int.TryParse(reportOnHomeScreen.Value, out int reportOnHomeScreenValue))
                    {
                        Settings.Default.Preference_Global_ReportOnHomeScreen = reportOnHomeScreenValue;
                    }
                });
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Each style is rebuilt only if its key already exists in the application resources, so a
        /// missing key stays missing. A new Style object replaces the old one, which elements
        /// referencing it through DynamicResource pick up. All work happens synchronously on the
        /// calling thread, and the returned task is already complete.
        /// </summary>
        internal Task SetPreferenceStyles()
        {
            if (Application.Current.Resources.Contains("TitleTotal"))
            {
                // Targets Run elements and takes its font size and weight from the settings at the
                // moment of the call, so later settings changes need another call to show up.
                Application.Current.Resources["TitleTotal"] = new Style(typeof(System.Windows.Documents.Run))
                {
                    Setters =
                    {
                        new Setter(
                            System.Windows.Documents.TextElement.FontSizeProperty,
                            Settings.Default.Preference_Global_TitleFontSize),

                        new Setter(
                            System.Windows.Documents.TextElement.FontWeightProperty,
                            Settings.Default.Preference_Global_TitleFontWeight),
                    }
                };
            }
            if (Application.Current.Resources.Contains("ValueTotal"))
            {
                Application.Current.Resources["ValueTotal"] = new Style(typeof(System.Windows.Documents.Run))
                {
                    Setters =
                    {
                        new Setter(
                            System.Windows.Documents.TextElement.FontSizeProperty,
                            Settings.Default.Preference_Global_ValueFontSize),

                        new Setter(
                            System.Windows.Documents.TextElement.FontWeightProperty,
                            Settings.Default.Preference_Global_ValueFontWeight),
                    }
                };
            }
            return Task.CompletedTask;
        }
    }
}
