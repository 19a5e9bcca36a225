/*
 * Edits and saves the user's totals display preferences: font size and weight for titles and for
 * values. The constructor fills both weight lists from one shared ID-to-weight table and clears
 * the size texts, so saving stays disabled until both sizes are typed. A parent can push stored
 * preferences in through AcquisitionOfExternalLoadOfSecuritiesByParentManager, which reads
 * preference IDs 4 to 7. The save command writes those same four IDs for the current user with
 * IdReport 0. The text and style setters also raise notifications for the derived size and weight
 * properties that bound previews read.
 */
#region NAMESPACES
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
#endregion

namespace Tablero_Comercial.UI.Config.Preference.Tabs
{
    /// <summary>
    /// TabTotalsView view model
    /// </summary>
    internal class TabTotalsViewModel : ViewModelBase
    {
        #region CONST, READONLY
        /// <summary>
        /// Created directly rather than passed in, so every instance of this view model owns its
        /// own repository.
        /// </summary>
        private readonly IPreferenceRepository _preferenceRepository = new PreferenceRepository();

        //Resources, fonts...
        private Dictionary<int, FontWeight> _stylesFont = new Dictionary<int, FontWeight>()
        {
            {0, FontWeights.Normal},
            {1, FontWeights.SemiBold},
            {2, FontWeights.Bold},
        };
        #endregion

        #region PROPERTIES WITH ACCESS AND NOTIFY
        string? _txtfontSizeTitle;
        public string? TxtFontSizeTitle
        {
            get { return _txtfontSizeTitle; }
            set
            {
                _txtfontSizeTitle = value;
                OnPropertyChanged(nameof(TxtFontSizeTitle));
                // FontSizeTitle is computed from this text, so its binding has to be told the
                // value changed.
                OnPropertyChanged(nameof(FontSizeTitle));
            }
        }

        string? _txtfontSizeValue;
        public string? TxtFontSizeValue
        {
            get { return _txtfontSizeValue; }
            set
            {
                _txtfontSizeValue = value;
                OnPropertyChanged(nameof(TxtFontSizeValue));
                OnPropertyChanged(nameof(FontSizeValue));
            }
        }
        //Resource fonts
        ItemSimpleComboBox? _styleTitles;
        public ItemSimpleComboBox StyleTitles
        {
            get { return _styleTitles; }
            set
            {
                _styleTitles = value;
                OnPropertyChanged(nameof(StyleTitles));
                // The preview weight depends on the selected ID, so it is refreshed whenever the
                // selection changes.
                OnPropertyChanged(nameof(FontWeightTitleExample));
            }
        }
        List<ItemSimpleComboBox> _listOfStyleTitles;
        public List<ItemSimpleComboBox> ListOfStylesTitles
        {
            get { return _listOfStyleTitles; }
            set
            {
                _listOfStyleTitles = value;
                OnPropertyChanged(nameof(ListOfStylesTitles));
            }
        }


        ItemSimpleComboBox? _styleValues;
        public ItemSimpleComboBox StyleValues
        {
            get { return _styleValues; }
            set
            {
                _styleValues = value;
                OnPropertyChanged(nameof(StyleValues));
                OnPropertyChanged(nameof(FontWeightValueExample));
            }
        }
        List<ItemSimpleComboBox> _listOfStyleValues;
        public List<ItemSimpleComboBox> ListOfStylesValues
        {
            get { return _listOfStyleValues; }
            set
            {
                _listOfStyleValues = value;
                OnPropertyChanged(nameof(ListOfStylesValues));
            }
        }

        /// <summary>
        /// Weight used to show example in tooltip of title examples
        /// </summary>
        public FontWeight FontWeightTitleExample
        {
            get
            {
                // A null selection maps to -1, which is not in the table, so the preview falls
                // back to Normal.
                if (_stylesFont.TryGetValue(StyleTitles?.ID ?? -1, out var result))
                {
                    return result;
                }
                return FontWeights.Normal;
            }
        }
        /// <summary>
        /// Weight used to show example in tooltip of value examples
        /// </summary>
        public FontWeight FontWeightValueExample
        {
            get
            {
                if (_stylesFont.TryGetValue(StyleValues?.ID ?? -1, out var result))
                {
                    return result;
                }
                return FontWeights.Normal;
            }
        }
        #endregion

        #region PROPERTIES FOR LOGIC
        /// <summary>
        /// Convert text at double, to have a value with max property
        /// </summary>
        public double FontSizeTitle
        {
            get
            {
                // Parsing uses the current culture. Text "14" yields 14, while empty or unparsable
                // text such as "abc" yields 1.
                if (!string.IsNullOrEmpty(_txtfontSizeTitle) && double.TryParse(_txtfontSizeTitle, out double result))
                {
                    return result;
                }
                return 1;
            }
        }
        /// <summary>
        /// Convert text at double, to have a value with max property
        /// </summary>
        public double FontSizeValue
        {
            get
            {
                if (!string.IsNullOrEmpty(_txtfontSizeValue) && double.TryParse(_txtfontSizeValue, out double result))
                {
                    return result;
                }
                return 1;
            }
        }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Guarrdar (Insertar en db) los ajustes, para usar de preferencias en el inicio del App
        /// </summary>
        public ICommand SaveCommand { get; private set; }
        #endregion

        #region CONSTRUCTOR
        public TabTotalsViewModel()
        {
            LoadInitialsResources();

            // Resources are loaded first, so CanSaveCommand already sees filled lists and empty
            // size texts.
            SaveCommand = new ViewModelCommandAsync(ExecuteSaveCommandAsync, CanSaveCommand);
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Applies stored preferences in the order 4 (title size), 5 (title style ID), 6 (value
        /// size) and 7 (value style ID), taking the first match for each ID. A null list clears all
        /// four fields.
        /// </summary>
        public void AcquisitionOfExternalLoadOfSecuritiesByParentManager(List<PreferenciasValue>? listOfPreferences)
        {
            #region TXTFONTSIZETITLE
            var contentFontSizeTitle = listOfPreferences?.Where(p => p.IdPreference == 4)?.FirstOrDefault();
            if (contentFontSizeTitle != null && double.TryParse(contentFontSizeTitle.Value, out var resultFontSizeTitle))
            {
                // A parsable size of zero or less leaves the current text unchanged instead of
                // clearing it. For example, "-3" keeps whatever was typed before.
                if (resultFontSizeTitle > 0)
                {
                    TxtFontSizeTitle = $"{resultFontSizeTitle}";
                }
            }
            else
            {
                // A missing or unparsable entry empties the text, which makes CanSaveCommand
                // return false.
                TxtFontSizeTitle = string.Empty;
            }
            #endregion

            #region STYLETITLE
            var contentIdSyleTitle = listOfPreferences?.Where(p => p.IdPreference == 5)?.FirstOrDefault();
            if (contentIdSyleTitle != null && int.TryParse(contentIdSyleTitle.Value, out var idSearch))
            {
                // An ID that parses but is not in the list, such as 9, gives null, so nothing is
                // selected and saving is disabled.
                StyleTitles = ListOfStylesTitles?
                    .Where(x => x.ID == idSearch)
                    .FirstOrDefault();
            }
            else
            {
                StyleTitles = null;
            }
            #endregion

            #region TXTFONTSIZEVALUE
            var contentFontSizeValue = listOfPreferences?.Where(p => p.IdPreference == 6)?.FirstOrDefault();
            if (contentFontSizeValue != null && double.TryParse(contentFontSizeValue.Value, out var resultFontSizeValue))
            {
                if (resultFontSizeValue > 0)
                {
                    TxtFontSizeValue = $"{resultFontSizeValue}";
                }
            }
            else
            {
                TxtFontSizeValue = string.Empty;
            }
            #endregion

            #region STYLEVALUES
            var contentIdSyleValues = listOfPreferences?.Where(p => p.IdPreference == 7)?.FirstOrDefault();
            if (contentIdSyleValues != null && int.TryParse(contentIdSyleValues.Value, out var idSearch2))
            {
                StyleValues = ListOfStylesValues?
                    .Where(x => x.ID == idSearch2)
                    .FirstOrDefault();
            }
            else
            {
                StyleValues = null;
            }
            #endregion
        }

        /// <summary>
        /// Builds the two lists as separate instances, so each combo box has its own items. Each
        /// box then selects the first entry of its list.
        /// </summary>
        private void LoadInitialsResources()
        {
            TxtFontSizeTitle = string.Empty;
            TxtFontSizeValue = string.Empty;

            // Description is the text form of the FontWeight, so the list shows weight names while
            // ID keeps the stored key.
            ListOfStylesTitles = _stylesFont
                .Select(st => new ItemSimpleComboBox() { ID = st.Key, Description = $"{st.Value}" })
                .ToList();
            StyleTitles = ListOfStylesTitles?.FirstOrDefault();


            ListOfStylesValues = _stylesFont
                .Select(st => new ItemSimpleComboBox() { ID = st.Key, Description = $"{st.Value}" })
                .ToList();
            StyleValues = ListOfStylesValues?.FirstOrDefault();
        }
        #endregion

        #region COMPLEMENTE METHODS
        private bool CanSaveCommand(object obj)
        {
            // Checks only that the size texts are non-empty, not that they parse. Text "abc"
            // passes here, and FontSizeTitle then saves it as "1".
            return
                //Fonts Size
                !string.IsNullOrEmpty(TxtFontSizeTitle) && !string.IsNullOrEmpty(TxtFontSizeValue) 
                && ListOfStylesTitles?.Any() == true && ListOfStylesValues?.Any() == true 
                && StyleTitles != null && StyleValues != null;
        }
        /// <summary>
        /// Reset at the start of each save and set when any insert reports failure, so callers can
        /// check the outcome afterwards.
        /// </summary>
        public bool IsErrorThrow { get; private set; }
        public async Task ExecuteSaveCommandAsync(object arg)
        {
            IsErrorThrow = false;

            // All four inserts start at once on the thread pool. The awaits below only decide
            // which results are read.
            var tInsert1 = Task.Run(() => _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
            {
                IdPreference = 4,
                IdReport = 0,
                IdUser = RuntimeEnvironment.IdUser,
                Value = $"{FontSizeTitle}" //Font title
            }));

            var tInsert2 = Task.Run(() => _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
            {
                IdPreference = 5,
                IdReport = 0,
                IdUser = RuntimeEnvironment.IdUser,
                Value = $"{StyleTitles.ID}" //style title
            }));

            var tInsert3 = Task.Run(() => _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
            {
                IdPreference = 6,
                IdReport = 0,
                IdUser = RuntimeEnvironment.IdUser,
                Value = $"{FontSizeValue}" //Font value
            }));

            var tInsert4 = Task.Run(() => _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
            {
                IdPreference = 7,
                IdReport = 0,
                IdUser = RuntimeEnvironment.IdUser,
                Value = $"{StyleValues.ID}" //style value
            }));

            // The results are read in order and reading stops at the first false, but the tasks
            // already started still run. If an insert throws, the await rethrows the exception and
            // the message box below is not reached.
            var resultAll1 = await tInsert1;
            if (resultAll1) { resultAll1 = await tInsert2; }
            if (resultAll1) { resultAll1 = await tInsert3; }
            if(resultAll1) { resultAll1 = await tInsert4; }

            // A single failed insert marks the whole save as failed, even if the earlier ones
            // succeeded.
            if (!resultAll1)
            {
                IsErrorThrow = true;
                MessageBox.Show($"Hubo un error en el proceso de registro de preferencias en la pestaña de totales, por favor intente de nuevo", "Error de inserción", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
