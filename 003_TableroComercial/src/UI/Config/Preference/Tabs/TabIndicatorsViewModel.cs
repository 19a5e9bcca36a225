/*
 * Backs the indicators preferences tab. It builds three option lists, sets their selections from
 * the user's stored preference records, and writes the chosen values back as three preference
 * rows. The constructor fills the period lists from a fixed dictionary and blocks while six
 * classifier names are read from the classification repository. A parent then calls
 * AcquisitionOfExternalLoadOfSecuritiesByParentManager to move the selections onto the stored
 * values. Save is enabled only when exactly one of the two product ranking modes is checked and
 * every selection that mode needs is set; saving starts all three inserts together and reports
 * failure through IsErrorThrow and a message box.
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
    class TabIndicatorsViewModel : ViewModelBase
    {
        public ItemSimpleComboBox RangeSales
        {
            get => _rangeSales;
            set
            {
                _rangeSales = value;
                OnPropertyChanged(nameof(RangeSales));
            }
        }
        private ItemSimpleComboBox _rangeSales;

        public List<ItemSimpleComboBox> ListOfRangeSales
        {
            get => _listOfRangeSales;
            set
            {
                _listOfRangeSales = value;
                OnPropertyChanged(nameof(ListOfRangeSales));
            }
        }
        private List<ItemSimpleComboBox> _listOfRangeSales;

        public bool IsCheckRBTopProducts
        {
            get => _isCheckRBTopProducts;
            set
            {
                _isCheckRBTopProducts = value;
                OnPropertyChanged(nameof(IsCheckRBTopProducts));
            }
        }
        private bool _isCheckRBTopProducts;

        public bool IsCheckRBProductsByClassification
        {
            get => _isCheckRBProductsByClassification;
            set
            {
                _isCheckRBProductsByClassification = value;
                OnPropertyChanged(nameof(IsCheckRBProductsByClassification));
            }
        }
        private bool _isCheckRBProductsByClassification;

        public ItemSimpleComboBox Classifier
        {
            get => _classifier;
            set
            {
                _classifier = value;
                OnPropertyChanged(nameof(Classifier));
            }
        }
        private ItemSimpleComboBox _classifier;

        public List<ItemSimpleComboBox> ListOfClassifier
        {
            get => _listOfClassifier;
            set
            {
                _listOfClassifier = value;
                OnPropertyChanged(nameof(ListOfClassifier));
            }
        }
        private List<ItemSimpleComboBox> _listOfClassifier;

        public ItemSimpleComboBox RangeCollection
        {
            get => _rangeCollection;
            set
            {
                _rangeCollection = value;
                OnPropertyChanged(nameof(RangeCollection));
            }
        }
        private ItemSimpleComboBox _rangeCollection;

        public List<ItemSimpleComboBox> ListOfRangeCollection
        {
            get => _listOfRangeCollection;
            set
            {
                _listOfRangeCollection = value;
                OnPropertyChanged(nameof(ListOfRangeCollection));
            }
        }
        private List<ItemSimpleComboBox> _listOfRangeCollection;

        public ICommand SaveCommand { get; private set; }



        /// <summary>
        /// Método de adquisición de lista de permisos desde la capa visual.
        /// *En el método adquirimos los componentes registrados en la lista externa
        /// y aplicamos los toggles a cada componente establecido.
        /// </summary>
        /// <param name="listOfPreferences">Lista de permisos cargada.</param>
        public void AcquisitionOfExternalLoadOfSecuritiesByParentManager(List<PreferenciasValue> listOfPreferences)
        {
            #region Agregando permiso Definiendo tamaño de periodo en ranking de productos y clientes por igual al mismo parámetro de inteligencia de negocios

            // Preference 2 of report 17 holds the sales period as the ID of a range item, so a
            // stored "3" selects the item with ID 3 (Mes). A missing or non-numeric value clears
            // the selection, which keeps Save disabled until the user picks a period.
            var ext1 = listOfPreferences?.Where(p => p.IdPreference == 2 && p.IdReport == 17).FirstOrDefault();

            if (ext1 != null && int.TryParse(ext1.Value, out int idSearch))
            {
                RangeSales = ListOfRangeSales.Where(r => idSearch.Equals(r.ID)).FirstOrDefault();
            }
            else
            {
                RangeSales = null;
            }

            #endregion

            #region Agregando permiso Agrupando ranking de productos por clasificación

            // Preference 3 is matched on IdPreference alone, whatever its IdReport. A number
            // naming one of the loaded classifiers (25 to 30) checks grouping by classification.
            // Any other number, such as the "0" that saving writes for top products, leaves
            // Classifier null and checks top products instead. A missing or non-numeric value
            // unchecks both options, so CanSaveCommand returns false until the user picks a mode.
            var ext2 = listOfPreferences?.Where(p => p.IdPreference == 3).FirstOrDefault();

            if (ext2 != null && int.TryParse(ext2.Value, out int idSearch2))
            {
                Classifier = ListOfClassifier?.Where(c => c.ID == idSearch2).FirstOrDefault();

                if (Classifier != null)
                {
                    IsCheckRBTopProducts = false;
                    IsCheckRBProductsByClassification = true;
                }
                else
                {
                    IsCheckRBTopProducts = true;
                    IsCheckRBProductsByClassification = false;
                }
            }
            else
            {
                IsCheckRBTopProducts = false;
                IsCheckRBProductsByClassification = false;
                Classifier = null;
            }

            #endregion

            #region Agregando permiso Definiendo tamaño del periodo en indicador de cobertura de cartera

            // Same rule as the sales period, applied to preference 8 of report 18 and the
            // collection coverage period.
            var ext3 = listOfPreferences?.Where(p => p.IdPreference == 8 && p.IdReport == 18).FirstOrDefault();

            if (ext3 != null && int.TryParse(ext3.Value, out int idSearch3))
            {
                RangeCollection = ListOfRangeCollection.Where(r => idSearch3.Equals(r.ID)).FirstOrDefault();
            }
            else
            {
                RangeCollection = null;
            }
            #endregion
        }

        /// <summary>
        /// Carga de recursos desde fuente externa a la vista principal correspondiente o externas como tal.
        /// </summary>
        private void LoadInitialsResources()
        {
            // Each period list takes the first six entries the dictionary yields, turning each
            // into an item whose ID is the key and whose Description is the text. When entries
            // come back in the order they were added, the entry keyed 7, "Personalizado", is left
            // out. The first item is the default until loaded preferences replace it.
            ListOfRangeSales = _rangesDictionary?.Take(6)
                .Select(r => new ItemSimpleComboBox()
                {
                    ID = r.Key,
                    Description = r.Value
                }).ToList();

            RangeSales = ListOfRangeSales?.FirstOrDefault();

            // The collection list gets its own item objects, so the two combo boxes never share
            // instances.
            ListOfRangeCollection = _rangesDictionary?.Take(6)
                .Select(r => new ItemSimpleComboBox()
                {
                    ID = r.Key,
                    Description = r.Value,
            }).ToList();

            RangeCollection = ListOfRangeCollection?.FirstOrDefault();


            // Reads the names of classifications 25 through 30 on a thread-pool thread, awaiting
            // each before the next, and appends them to ListOfClassifier in ID order.
            // ListOfClassifier is assigned a new list before this function is called, so there is
            // always a list to append to.
            async Task GetListClassifier()
            {
                await Task.Run(async () =>
                {
                    for (int i = 25; i <= 30; i++)
                    {
                        ListOfClassifier.Add(new ItemSimpleComboBox
                        {
                            ID = i,
                            Description = await _classificationRepository.GetNameClassification(i)
                        });
                    }
                }).ConfigureAwait(false);
            }

            ListOfClassifier = new List<ItemSimpleComboBox>();

            var loadList = GetListClassifier();
            // Blocks the constructor until all six names are loaded; any exception from the
            // repository surfaces here wrapped in an AggregateException. The await above does not
            // come back to this (blocked) thread, so the wait can end.
            loadList.Wait();
        }

        /// <summary>
        /// Diccionario estandar de claves y rangos en la asignación de preferencias de la pestaña de indicadores
        /// </summary>
        private readonly Dictionary<int, string> _rangesDictionary = new Dictionary<int, string>()
        {
            { 1, "Día" },
            { 2, "Semana" },
            { 3, "Mes" },
            { 4, "Trimestre" },
            { 5, "Semestre" },
            { 6, "Anual" },
            { 7, "Personalizado"}
        };

        /// <summary>
        /// Field initializers run before the constructor body, so both repositories and the ranges
        /// dictionary already exist when LoadInitialsResources uses them.
        /// </summary>
        private readonly IClassificationRepository _classificationRepository = new ClassificationRepository();
        private readonly IPreferenceRepository _preferenceRepository = new PreferenceRepository();


        public TabIndicatorsViewModel()
        {
            // The command is created before the lists are loaded; its predicate reads the lists
            // and selections each time it is queried.
            SaveCommand = new ViewModelCommandAsync(ExecuteSaveCommandAsync, CanSaveCommand);
            LoadInitialsResources();
        }

        private bool CanSaveCommand(object obj)
        {
            // The XOR demands exactly one ranking mode. Both checked, or both unchecked (the state
            // left by a missing or unreadable preference 3), returns false. With top products
            // checked only the two period selections are needed; with classification checked, the
            // classifier list must also be non-empty and a classifier chosen.
            if (IsCheckRBProductsByClassification ^ IsCheckRBTopProducts)
            {
                if (ListOfRangeSales?.Any() == true && RangeSales is not null)
                {
                    if (ListOfRangeCollection?.Any() == true && RangeCollection is not null)
                    {
                        if (IsCheckRBTopProducts)
                        {
                            return true;
                        }
                        else if (IsCheckRBProductsByClassification)
                        {
                            if (ListOfClassifier?.Any() == true)
                            {
                                return Classifier is not null;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Bandera de anomalia externa en la gestión de registro de preferencias en la pestaña de indicadores, 
        /// recomendable consultar antes de dar una acción estrictamente relacional con el proceso sin evitarlo.
        /// </summary>
        public bool IsErrorThrow { get; private set; }

        public async Task ExecuteSaveCommandAsync(object arg)
        {
            // Reset on every run so the flag reflects only this save.
            IsErrorThrow = false;

            // All three inserts are started on the thread pool before any is awaited, so they can
            // run concurrently. Each lambda reads its selection when it runs, and CanSaveCommand
            // has already required those selections to be non-null.
            var tRangeSales = Task.Run(() =>
            {
                return _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
                {
                    IdPreference = 2,
                    IdReport = 17,
                    IdUser = RuntimeEnvironment.IdUser,
                    Value = RangeSales.ID.ToString()
                });
            });

            Task<bool> tClassifier;

            // Top products is stored as preference 3 with value "0". That value matches no
            // classifier ID on load, which restores the top products mode.
            if (IsCheckRBTopProducts)
            {

                tClassifier = Task.Run(() =>
                {
                    return _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
                    {
                        IdPreference = 3,
                        IdReport = 0,
                        IdUser = RuntimeEnvironment.IdUser,
                        Value = "0"
                    });
                });
            }
            else
            {
                tClassifier = Task.Run(() =>
                {
                    return _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
                    {
                        IdPreference = 3,
                        IdReport = 0,
                        IdUser = RuntimeEnvironment.IdUser,
                        Value = Classifier.ID.ToString()
                    });
                });
            }

            var tRangeCollection = Task.Run(() =>
            {
                return _preferenceRepository.InsertPreferenceValue(new PreferenciasValue()
                {
                    IdPreference = 8,
                    IdReport = 18,
                    IdUser = RuntimeEnvironment.IdUser,
                    Value = RangeCollection.ID.ToString()
                });
            });

            // Results are awaited in order and short-circuit: if the sales insert returns false,
            // the other two are not awaited, although they were already started. r2 ends true only
            // when every awaited insert returned true. An exception from an awaited insert
            // propagates out of this method instead of setting the flag.
            var r1 = await tRangeSales;
            if (r1)
            {
                r1 = await tClassifier;
            }

            var r2 = r1;

            if (r2)
            {
                r2 = await tRangeCollection;
            }

            // A false from any awaited insert sets IsErrorThrow, which callers can read once this
            // method completes, and shows the error dialog.
            if (!r2)
            {
                IsErrorThrow = true;
                MessageBox.Show("Hubo un error en el proceso de registro de preferencias en la pestaña de indicadores, por favor intente de nuevo",
                            "Error de inserción",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
            }
        }
    }
}
