/*
 * Moves Search items between two observable lists, NoSelectList and SelectList, for a two-list
 * picker. Each command reads its parameter to choose a single or an all move, calls CambiarUno or
 * CambiarAll, then resets both selections to the first item of each list. CambiarUno inserts by
 * Name, so a destination that is already sorted stays sorted. CambiarAll replaces the destination
 * collection through a ref to its backing field, so the calling command must raise the property
 * change itself.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept
{
    internal class ContentConceptViewModel : ViewModelBase
    {
        #region Declaracion de control

        private ObservableCollection<Search> _NoSelectList;
        public ObservableCollection<Search> NoSelectList
        {
            get
            {
                return _NoSelectList;
            }
            set
            {
                _NoSelectList = value;
                OnPropertyChanged("NoSelectList");
            }
        }

        private Search _NoSelectItem;
        public Search NoSelectItem
        {
            get
            {
                return _NoSelectItem;
            }
            set
            {
                _NoSelectItem = value;
                OnPropertyChanged("NoSelectItem");
            }
        }

        private ObservableCollection<Search> _SelectList;
        public ObservableCollection<Search> SelectList
        {
            get
            {
                return _SelectList;
            }
            set
            {
                _SelectList = value;
                OnPropertyChanged("SelectList");
            }
        }

        private Search _SelectItem;
        public Search SelectItem
        {
            get
            {
                return _SelectItem;
            }
            set
            {
                _SelectItem = value;
                OnPropertyChanged("SelectItem");
            }
        }

        private string _pluralEntityName;
        public string PluralEntityName
        {
            get
            {
                return _pluralEntityName;
            }
            set
            {
                _pluralEntityName = value;
                OnPropertyChanged("PluralEntityName");
            }
        }

        /// <summary>
        /// The current choice as one item for report headers: the selected names joined with
        /// commas, or "Todos los ..." when nothing is selected, because an empty selection filters
        /// nothing.
        /// </summary>
        public SelectItem SelectFilter => new SelectItem
        {
            Description = SelectList?.Any() == true
                ? string.Join(", ", SelectList.Select(x => x.Name))
                : $"Todos los {PluralEntityName?.ToLower()}"
        };
        #endregion

        #region constructors

        public ContentConceptViewModel()
        {
        }

        //ForOpen desde la cotizacion
        public ContentConceptViewModel(List<Search> NoSelectList, List<Search> SelectList, string pPluralEntityName = "Conceptos")
        {
            // The incoming lists are copied into new collections, so moves in the dialog leave the
            // caller's lists unchanged; neither copy is sorted here.
            PluralEntityName = pPluralEntityName;
            //Conceptos
            this.NoSelectList = new ObservableCollection<Search>(NoSelectList);
            NoSelectItem = this.NoSelectList.FirstOrDefault();

            //Conceptos añadidos
            this.SelectList = new ObservableCollection<Search>(SelectList);
            SelectItem = this.SelectList.FirstOrDefault();

            ToLeftCommand = new ViewModelCommand(ExecuteToLeftCommand);
            ToRightCommand = new ViewModelCommand(ExecuteToRightCommand);
        }

        #endregion

        #region Commands
        public ICommand ToLeftCommand { get; }
        public ICommand ToRightCommand { get; }
        #endregion

        #region methods
        /// <summary>
        /// Moves items from SelectList to NoSelectList. A Button chooses the mode by its Tag
        /// ("Single" or "All"), a ListView parameter always means a single move of SelectItem, and
        /// any other parameter leaves _Valor empty so nothing happens.
        /// </summary>
        private void ExecuteToLeftCommand(object obj)
        {
            var _Valor = string.Empty;

            if (obj is Button button)
            {
                _Valor = (string)button.Tag;
            }
            else if (obj is ListView)
            {
                _Valor = "Single";
            }

            if (_Valor.Equals("Single"))
            {
                CambiarUno(SelectList, NoSelectList, SelectItem);
                NoSelectItem = NoSelectList.FirstOrDefault();
                SelectItem = SelectList.FirstOrDefault();
            }
            else if (_Valor.Equals("All"))
            {
                // CambiarAll assigns straight to _NoSelectList, bypassing the setter, so the
                // change is raised here for the bound view to see the new list.
                CambiarAll(SelectList, ref _NoSelectList);
                OnPropertyChanged("NoSelectList");
                NoSelectItem = NoSelectList.FirstOrDefault();
                SelectItem = SelectList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same as ExecuteToLeftCommand in the other direction: single moves take NoSelectItem, and
        /// All merges everything into a new SelectList.
        /// </summary>
        private void ExecuteToRightCommand(object obj)
        {
            var _Valor = string.Empty;

            if (obj is Button button)
            {
                _Valor = (string)button.Tag;
            }
            else if (obj is ListView)
            {
                _Valor = "Single";
            }

            if (_Valor.Equals("Single"))
            {
                CambiarUno(NoSelectList, SelectList, NoSelectItem);
                NoSelectItem = NoSelectList.FirstOrDefault();
                SelectItem = SelectList.FirstOrDefault();
            }
            else if (_Valor.Equals("All"))
            {
                CambiarAll(NoSelectList, ref _SelectList);
                OnPropertyChanged("SelectList");
                NoSelectItem = NoSelectList.FirstOrDefault();
                SelectItem = SelectList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Does nothing when value is null or cannot be removed from ori, so a stale selection
        /// never adds an item to des.
        /// </summary>
        private void CambiarUno(ObservableCollection<Search> ori, ObservableCollection<Search> des, Search value)
        {
            if (value != null)
            {
                var _comparer = Comparer<string>.Default;

                //Si removio el elemento del origen...
                if (ori.Remove(value))
                {
                    //Busca la posicion para meterlo en el destino
                    int i = 0;
                    // Finds the first item whose Name is greater than or equal to value.Name. For
                    // destination names A, C, E and value D, the loop passes A and C (i = 2) and
                    // stops at E, so D lands between C and E; if no name qualifies, i reaches
                    // des.Count and the item is appended.
                    foreach (Search _item in des)
                    {
                        if (_comparer.Compare(value.Name, _item.Name) <= 0) break;
                        i++;
                    }

                    //Meter en la posicion calculada
                    des.Insert(i, value);
                }
            }
        }

        private void CambiarAll(ObservableCollection<Search> ori, ref ObservableCollection<Search> des)
        {
            // The new collection is filled from ori and des before ori is cleared, so clearing ori
            // does not empty it; assigning des through ref replaces the caller's field instead of
            // editing the old collection.
            var temp = new ObservableCollection<Search>(ori.Concat(des).OrderBy(x => x.Name));

            // Limpiar listas
            ori.Clear();

            //Referenciar lista al temporal
            des = temp;
        }
        #endregion
    }
}
