/*
 * View model for the concept selection dialog. It copies the view's Items into an observable list
 * for the grid. A select-all toggle pushes the current IsSelectedAll into every item's IsChecked.
 * Each row check fires a command that recomputes IsSelectedAll, so the header box follows the
 * rows. Accept writes the list back to the view's Items and closes the window passed as parameter
 * with a true result. All three commands are enabled only while the list has items.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Dialogs.SelectConcept
{
    class DialogSelectConceptViewModel : ViewModelBase
    {
        private readonly DialogSelectConceptView _view;

        private string _HeaderColumnMain = string.Empty;

        public string HeaderColumnMain
        {
            get => _HeaderColumnMain;
            set
            {
                _HeaderColumnMain = value;
                OnPropertyChanged("HeaderColumnMain");
            }
        }

        private ObservableCollection<SelectItem> _conceptList;

        public ObservableCollection<SelectItem> ConceptList
        {
            get => _conceptList;
            set
            {
                _conceptList = value;
                OnPropertyChanged("ConceptList");
            }
        }


        private bool _isSelectedAll = false;

        public bool IsSelectedAll
        {
            get => _isSelectedAll;
            set
            {
                _isSelectedAll = value;
                OnPropertyChanged("IsSelectedAll");
            }
        }

        public System.Windows.Input.ICommand AcceptCommand { get; }
        public System.Windows.Input.ICommand SelectAllCommand { get; }
        /// <summary>
        /// Bound to row check changes, so the select-all state is recomputed after each tick.
        /// </summary>
        public System.Windows.Input.ICommand ComprobateCheckCommand { get; }

        #region Constructor

        /// <summary>
        /// Leaves ConceptList and all commands null, so the dialog's bindings get nothing to work
        /// with.
        /// </summary>
        public DialogSelectConceptViewModel()
        {
        }

        public DialogSelectConceptViewModel(DialogSelectConceptView View)
        {
            _view = View;
            ConceptList = new ObservableCollection<SelectItem>(_view.Items);
            AcceptCommand = new ViewModelCommand(ExecuteAcceptCommand, CanExecute);
            SelectAllCommand = new ViewModelCommand(ExecuteSelectAllCommand, CanExecute);
            ComprobateCheckCommand = new RelayCommand<object>(ExecuteCompCheckCommand, CanExecute);
            // Runs once at start so the header box reflects items that arrive already checked.
            Validate();
        }

        #endregion

        private bool CanExecute(object obj)
        {
            return ConceptList.Count > 0;
        }

        public void ExecuteAcceptCommand(object obj)
        {
            // Creates a new list holding the same item objects the grid edited.
            _view.Items = ConceptList.ToList();
            // The command parameter must be the dialog window itself, or this cast throws.
            var window = (Window)obj;
            window.DialogResult = true;
            window.Close();
        }

        /// <summary>
        /// Relies on the checkbox binding having already written the new IsSelectedAll before the
        /// command runs.
        /// </summary>
        private void ExecuteSelectAllCommand(object obj)
        {
            foreach (var item in ConceptList)
                item.IsChecked = this.IsSelectedAll;
        }

        private void ExecuteCompCheckCommand(object obj)
        {
            Validate();
        }

        private void Validate()
        {
            // Only items whose IsChecked equals true are counted. For example, 3 of 3 checked
            // gives true, 2 of 3 gives false, and an empty list gives false.
            IsSelectedAll =
                ConceptList.Count > 0 && ConceptList.Count == ConceptList.Where(x => x.IsChecked.Equals(true)).Count();
        }
    }
}
