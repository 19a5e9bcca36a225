/*
 * Moves classification values between a left list (a classifier's ValuesNotSelect) and a right
 * list (its ValuesSelect) for up to six classifiers, each in its own slot. Slot i ties
 * ArrayOfClassifier[i] to ClaLeftSelect[i] and ClaRightSelect[i], the highlighted value on each
 * side. The two commands receive a Button or a ListView. GetIndex turns the list's name into a
 * slot, and the Button's Tag picks one value ("Single") or every value ("All"). CambiarUno or
 * CambiarAll then rebuilds the lists, sorted by Description, and both highlights reset to the
 * first item on each side.
 */
namespace Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Tablero_Comercial.Core;
    using Tablero_Comercial.Core.Commands;
    using Tablero_Comercial.Entities.Domain;
    class ContentSorterViewModel : ViewModelBase
    {
        #region Private Attributes

        /// <summary>
        /// Highlighted value per slot in the left list; the same index as ArrayOfClassifier.
        /// </summary>
        private ClassificationValue[] _claLeftSelect;

        private ClassificationValue[] _claRightSelect;

        /// <summary>
        /// Per-slot classifiers whose ValuesNotSelect and ValuesSelect are the left and right
        /// lists.
        /// </summary>
        private Classifier[] _arrayOfClasiffier;

        #endregion

        #region Public Attributes

        public ClassificationValue[] ClaLeftSelect
        {
            get
            {
                return this._claLeftSelect;
            }
            set
            {
                this._claLeftSelect = value;
                OnPropertyChanged("ClaLeftSelect");
            }
        }

        public ClassificationValue[] ClaRightSelect
        {
            get
            {
                return this._claRightSelect;
            }
            set
            {
                this._claRightSelect = value;
                OnPropertyChanged("ClaRightSelect");
            }
        }

        public Classifier[] ArrayOfClassifier
        {
            get
            {
                return this._arrayOfClasiffier;
            }
            set
            {
                this._arrayOfClasiffier = value;
                OnPropertyChanged("ArrayOfClassifier");
            }
        }

        #endregion

        #region Commands

        public ICommand ToLeftCommand { get; }

        public ICommand ToRightCommand { get; }

        #endregion

        #region Constructor

        public ContentSorterViewModel()
        {
            // Six slots, matching the names list1 to list6 that GetIndex recognises.
            this.ClaLeftSelect = new ClassificationValue[6];
            this.ClaRightSelect = new ClassificationValue[6];
            this.ArrayOfClassifier = new Classifier[6];

            this.ToLeftCommand = new ViewModelCommand(ExecuteToLeftCommand);
            this.ToRightCommand = new ViewModelCommand(ExecuteToRightCommand);
        }

        public ContentSorterViewModel(Classification classification)
            : this()
        {
            // A null classification leaves ArrayOfClassifier null and skips the pre-selection
            // below.
            this.ArrayOfClassifier = classification?.ArrayOfClassifier;

            if (this._arrayOfClasiffier != null)
            {
                for (int i = 0; i < this.ArrayOfClassifier.Length; i++)
                {
                    // FirstOrDefault gives null for an empty list, and a null classifier also
                    // yields null.
                    this.ClaLeftSelect[i] = this._arrayOfClasiffier[i]?.ValuesNotSelect
                        ?.FirstOrDefault();

                    this.ClaRightSelect[i] = this._arrayOfClasiffier[i]?.ValuesSelect
                        ?.FirstOrDefault();
                }
            }
        }

        #endregion

        #region Private Methods

        private void ExecuteToLeftCommand(object obj)
        {
            // Index stays 0 if the list name is not recognised, and tag stays empty when obj is
            // neither control, so neither branch below runs.
            int index = 0;
            string tag = string.Empty;

            if (obj is Button button)
            {
                this.GetIndex(ref index, button);
                tag = (string)button.Tag;
            }
            else if (obj is ListView list)
            {
                this.GetIndex(ref index, list);
                // A ListView (a double-clicked item) always means moving a single value.
                tag = "Single";
            }

            if (tag.Equals("Single"))
            {
                // Moves the value highlighted in the right list back to the left.
                CambiarUno(ref this._arrayOfClasiffier[index], this._claRightSelect[index], false);

                // Highlights are re-read after the move because the moved value is no longer in
                // its old list.
                this.ClaLeftSelect[index] = this._arrayOfClasiffier[index]?.ValuesNotSelect?.FirstOrDefault();
                this.ClaRightSelect[index] = this._arrayOfClasiffier[index]?.ValuesSelect?.FirstOrDefault();
            }
            else if (tag.Equals("All"))
            {
                CambiarAll(ref this._arrayOfClasiffier[index], false);

                this.ClaLeftSelect[index] = this._arrayOfClasiffier[index]?.ValuesNotSelect?.FirstOrDefault();
                this.ClaRightSelect[index] = this._arrayOfClasiffier[index]?.ValuesSelect?.FirstOrDefault();
            }
        }

        private void ExecuteToRightCommand(object obj)
        {
            int index = 0;
            string tag = string.Empty;

            if (obj is Button button)
            {
                this.GetIndex(ref index, button);
                tag = (string)button.Tag;
            }
            else if (obj is ListView list)
            {
                this.GetIndex(ref index, list);
                tag = "Single";
            }

            if (tag.Equals("Single"))
            {
                // Moves the value highlighted in the left list over to the right.
                CambiarUno(ref this._arrayOfClasiffier[index], this._claLeftSelect[index], true);

                this.ClaLeftSelect[index] = this._arrayOfClasiffier[index]?.ValuesNotSelect?.FirstOrDefault();
                this.ClaRightSelect[index] = this._arrayOfClasiffier[index]?.ValuesSelect?.FirstOrDefault();
            }
            else if (tag.Equals("All"))
            {
                CambiarAll(ref this._arrayOfClasiffier[index], true);

                this.ClaLeftSelect[index] = this._arrayOfClasiffier[index]?.ValuesNotSelect?.FirstOrDefault();
                this.ClaRightSelect[index] = this._arrayOfClasiffier[index]?.ValuesSelect?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds the receiving list from value plus every value already there and sorts it by
        /// Description. The source list is rebuilt without any item equal to value. Example with
        /// LeftToRight: left {A, C}, right {B}, value C gives left {A} and right {B, C}. Nothing
        /// changes when value is null or the source list is null or empty.
        /// </summary>
        private void CambiarUno(ref Classifier classifier, ClassificationValue value, bool LeftToRight)
        {
            if (LeftToRight)
            {
                if (value != null && (classifier?.ValuesNotSelect?.Any() ?? false))
                {
                    List<ClassificationValue> list = new List<ClassificationValue> { value };

                    if (classifier?.ValuesSelect?.Any() ?? false)
                    {
                        list.AddRange(classifier.ValuesSelect);
                    }

                    // Equals decides removal, so every item equal to value leaves the source list.
                    classifier.ValuesNotSelect =
                        classifier.ValuesNotSelect.Where(x => !x.Equals(value)).ToList();

                    classifier.ValuesSelect = list.OrderBy(x => x.Description).ToList();

                    list = null;
                }
            }
            else
            {
                // Mirror case: value leaves ValuesSelect and joins ValuesNotSelect.
                if (value != null && (classifier?.ValuesSelect?.Any() ?? false))
                {
                    List<ClassificationValue> list = new List<ClassificationValue> { value };

                    if (classifier?.ValuesNotSelect?.Any() ?? false)
                    {
                        list.AddRange(classifier.ValuesNotSelect);
                    }

                    classifier.ValuesSelect =
                        classifier.ValuesSelect.Where(x => !x.Equals(value)).ToList();

                    classifier.ValuesNotSelect = list.OrderBy(x => x.Description).ToList();

                    list = null;
                }
            }
        }

        /// <summary>
        /// Merges both lists into the receiving side, sorted by Description, and leaves the source
        /// side as a new empty list. Example right to left: right {B}, left {A, C} gives left {A,
        /// B, C} and right {}. A null classifier is ignored.
        /// </summary>
        private void CambiarAll(ref Classifier classifier, bool LeftToRight)
        {
            if (classifier == null)
            {
                return;
            }

            List<ClassificationValue> list = new List<ClassificationValue>();

            if (LeftToRight)
            {
                if (classifier.ValuesNotSelect?.Any() ?? false)
                {
                    list.AddRange(classifier.ValuesNotSelect);
                }

                // The source side becomes an empty list rather than null.
                classifier.ValuesNotSelect = new List<ClassificationValue>();

                if (classifier.ValuesSelect?.Any() ?? false)
                {
                    list.AddRange(classifier.ValuesSelect);
                }

                // Source values come first, but the sort by Description sets the final order.
                classifier.ValuesSelect = list.OrderBy(x => x.Description).ToList();
            }
            else
            {
                if (classifier.ValuesSelect?.Any() ?? false)
                {
                    list.AddRange(classifier.ValuesSelect);
                }

                classifier.ValuesSelect = new List<ClassificationValue>();

                if (classifier.ValuesNotSelect?.Any() ?? false)
                {
                    list.AddRange(classifier.ValuesNotSelect);
                }

                classifier.ValuesNotSelect = list.OrderBy(x => x.Description).ToList();
            }

            list = null;
        }

        /// <summary>
        /// Assumes the button sits in a Grid whose second child is a Border wrapping the ListView
        /// for that slot; any other layout gives a null reference here.
        /// </summary>
        private void GetIndex(ref int index, Button button)
        {
            Grid parent = button.Parent as Grid;
            Border border = parent.Children[1] as Border;
            ListView list = border.Child as ListView;

            this.GetIndex(ref index, list);
        }

        /// <summary>
        /// Maps list1 to list6 onto slots 0 to 5; any other name leaves index as the caller set it.
        /// </summary>
        private void GetIndex(ref int index, ListView list)
        {
            switch (list.Name)
            {
                case "list1":
                    index = 0;
                    break;

                case "list2":
                    index = 1;
                    break;

                case "list3":
                    index = 2;
                    break;

                case "list4":
                    index = 3;
                    break;

                case "list5":
                    index = 4;
                    break;

                case "list6":
                    index = 5;
                    break;

                default:
                    break;
            }
        }

        #endregion
    }
}
