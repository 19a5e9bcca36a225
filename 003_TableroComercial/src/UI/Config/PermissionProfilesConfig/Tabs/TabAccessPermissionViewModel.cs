/*
 * Manages the access-permission tab: a checkable list of general permissions and a select-all flag
 * that follows it. LoaderTab fills AccessList from permission records and then recomputes the
 * flag. The select-all command copies one checkbox state onto every item. The check command
 * recomputes the flag after a single item is toggled. The flag is true only when every listed item
 * is checked.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Config.PermissionProfilesConfig.Content;

namespace Tablero_Comercial.UI.Config.PermissionProfilesConfig.Tabs
{
    /// <summary>
    /// TabAccessPermissionView view model
    /// </summary>
    internal class TabAccessPermissionViewModel : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Starts empty, so the check logic has something to loop over before LoaderTab runs.
        /// </summary>
        private ObservableCollection<GlobalPermission> _AccessList = new ObservableCollection<GlobalPermission>();
        public ObservableCollection<GlobalPermission> AccessList
        {
            get { return _AccessList; }
            set
            {
                _AccessList = value;
                // LoaderTab replaces the whole collection, so this notification is what makes a
                // bound list pick up the new instance.
                OnPropertyChanged(nameof(AccessList));
            }
        }

        /// <summary>
        /// True only when every item in AccessList is checked; ReviewChecksAll is the only code
        /// that derives it from the list.
        /// </summary>
        private bool _Access_IsSelectedAll;

        public bool Access_IsSelectedAll
        {
            get { return _Access_IsSelectedAll; }
            set
            {
                _Access_IsSelectedAll = value;
                OnPropertyChanged(nameof(Access_IsSelectedAll));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command to mark/unmark all options
        /// </summary>
        public ICommand Access_SelectAllCommand { get; set; }

        /// <summary>
        /// Read if all options checked
        /// </summary>
        public ICommand Access_ComprobateCheckCommand { get; set; }

        #endregion

        #region Constructor

        public TabAccessPermissionViewModel()
        {
            // Takes the CheckBox itself as the parameter, so the command reads its state directly
            // instead of reading Access_IsSelectedAll.
            Access_SelectAllCommand = new RelayCommand<CheckBox>(ExecuteAccess_SelectAllCommand);

            // Meant to run after an individual item is toggled, so the select-all flag follows
            // manual changes.
            Access_ComprobateCheckCommand = new ViewModelCommand(ExecuteAccess_ComprobateCheckCommand);
        }

        #endregion

        #region NAVIGATION METHODS

        private void ExecuteAccess_ComprobateCheckCommand(object obj)
        {
            ReviewChecksAll();
        }

        private void ExecuteAccess_SelectAllCommand(CheckBox obj)
        {
            // A null CheckBox, or a null IsChecked, counts as unchecked, so every item gets
            // cleared.
            bool isChecked = obj?.IsChecked.GetValueOrDefault() ?? false;

            // Access_IsSelectedAll is not recomputed here. After this loop all items hold the same
            // value.
            foreach (var item in AccessList)
            {
                item.Check = isChecked;
            }
        }

        #endregion

        #region EXTERNAL ACTIONS

        internal void LoaderTab(List<PermissionRegistration> PermissionsList)
        {
            // Keeps only records with IdReport 0 and sorts them by description. For example,
            // records with IdReport 0, 0 and 3 produce a two-item list.
            AccessList = new ObservableCollection<GlobalPermission>(
                PermissionsList
                    .Where(x => x.IdReport == 0)
                    .Select(x => new GlobalPermission()
                    {
                        IdPermission = x.IdPermission,
                        Description = x.DescriptionPermission,
                        Check = x.Access
                    })
                    .OrderBy(x => x.Description));

            // Brings the select-all flag in line with the freshly loaded Access values.
            ReviewChecksAll();
        }
        
        /// <summary>
        /// Starts at true and ANDs in each item. Items true, false, true give false, and an empty
        /// list leaves the flag true.
        /// </summary>
        private void ReviewChecksAll() 
        {
            bool allChecked = true;

            foreach (var item in AccessList)
            {
                allChecked &= item.Check;
            }

            Access_IsSelectedAll = allChecked;
        }
        #endregion
    }
}
