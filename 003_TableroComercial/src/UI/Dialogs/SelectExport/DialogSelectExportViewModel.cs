/*
 * View model for the export dialog, with two modes chosen by constructor. Excel mode takes a date
 * range and can show an include-classifiers checkbox. PDF mode adds an orientation combo box. Both
 * list the export options, select the first, and on export ask for a path under the company
 * route's reports folder, creating the folder if it is missing. On confirmation the view receives
 * Status, FileName and the chosen export carrying the checkbox value. The window passed as command
 * parameter then closes with a true result. Cancelling the save dialog leaves the export dialog
 * open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Dialogs.SelectExport
{
    class DialogSelectExportViewModel : ViewModelBase
    {
        #region Initial
        /// <summary>
        /// The export handlers write their results here, and callers read them after the dialog
        /// closes.
        /// </summary>
        private DialogSelectExportView View { get; set; }
        private DateTime Initial { get; set; }
        private DateTime Final { get; set; }

        #endregion

        #region Binding
        /// <summary>
        /// Reset to false on every selection change, so a new export type never inherits the
        /// previous choice.
        /// </summary>
        private bool _IsCheckCla;

        public bool IsCheckCla
        {
            get => _IsCheckCla;
            set
            {
                _IsCheckCla = value;
                OnPropertyChanged("IsCheckCla");
            }
        }

        private Visibility _VisibilityIncludeCla = Visibility.Collapsed;

        public Visibility VisibilityIncludeCla
        {
            get => _VisibilityIncludeCla;
            set
            {
                _VisibilityIncludeCla = value;
                OnPropertyChanged("VisibilityIncludeCla");
            }
        }

        private Export _item;

        public Export ExportItem
        {
            get => _item;
            set
            {
                _item = value;
                OnPropertyChanged("ExportItem");
            }
        }


        private List<Export> _list;

        public List<Export> ExportList
        {
            get => _list;
            set
            {
                _list = value;
                OnPropertyChanged("ExportItem");
            }
        }

        /// <summary>
        /// Filled with the orientation map's display texts. The PDF constructor fills it again and
        /// selects the first entry.
        /// </summary>
        private List<string> _OrientationList = OrientationGraphAux.EnumToStringMap.Values.ToList();

        public List<string> OrientationList
        {
            get => _OrientationList;
            set
            {
                _OrientationList = value;
                OnPropertyChanged("OrientationList");
            }
        }

        /// <summary>
        /// Holds display text, not the enum. PDF export maps it back to its key through the same
        /// map.
        /// </summary>
        private string _OrientationItem = string.Empty;

        public string OrientationItem
        {
            get => _OrientationItem;
            set
            {
                _OrientationItem = value;
                OnPropertyChanged("OrientationItem");
            }
        }

        /// <summary>
        /// Collapsed by default, so in Excel mode CanExport ignores OrientationItem.
        /// </summary>
        private Visibility _VOrientation = Visibility.Collapsed;

        public Visibility VOrientation
        {
            get => _VOrientation;
            set
            {
                _VOrientation = value;
                OnPropertyChanged("VOrientation");
            }
        }

        #endregion

        #region ICommand & Actions
        public System.Windows.Input.ICommand ExportCommand { get; set; }
        public System.Windows.Input.ICommand SelectChangedCommand { get; private set; }
        #endregion

        #region Constructor

        public DialogSelectExportViewModel()
        {
        }

        public DialogSelectExportViewModel(List<Export> exports, DateTime Initial, DateTime Final,
            DialogSelectExportView View)
        {
            // With null or empty exports the classifiers checkbox keeps its collapsed default.
            // Otherwise the first export's flag decides it.
            if (exports != null && exports.Count > 0)
                VisibilityIncludeCla = exports.First().IsVisibilityCheckboxClassifiers
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            this.View = View;
            this.Initial = Initial;
            this.Final = Final;
            ExportList = exports;
            ExportItem = ExportList.FirstOrDefault();
            SelectChangedCommand = new ViewModelCommand(ExecuteSelChangeCommand, CanSelChange);
            ExportCommand = new ViewModelCommand(ExecuteExportCommand, CanExport);
        }

        /// <summary>
        /// PDF mode. ExportItem is dereferenced right after selection, so at least one export must
        /// be supplied.
        /// </summary>
        public DialogSelectExportViewModel(List<Export> exports, DialogSelectExportView View)
        {
            #region Initial Orientation

            OrientationList = OrientationGraphAux.EnumToStringMap.Values.ToList();
            OrientationItem = OrientationList.FirstOrDefault();

            #endregion


            this.View = View;
            ExportList = exports;
            ExportItem = ExportList.FirstOrDefault();
            // Only the first export's flag sets orientation visibility. Changing the selection
            // later does not update it.
            VOrientation = ExportItem.IsVisibilityComboBoxOrientation ? Visibility.Visible : Visibility.Collapsed;

            SelectChangedCommand = new ViewModelCommand(ExecuteSelChangeCommand, CanSelChange);
            ExportCommand = new ViewModelCommand(ExecuteExportCommandPDF, CanExport);
        }

        #endregion

        #region Methods

        #region --> ExportPDF Logic

        private void ExecuteExportCommandPDF(object obj)
        {
            #region Variables

            // Reports always go into a "Reportes Tablero" subfolder of the configured company
            // route.
            var path = Settings.Default.CompanyRoute + "\\Reportes Tablero";

            // VALIDATION: Is null path 
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // The name joins the export description, the chosen orientation text and the current
            // time. Hyphens replace colons in the time because Windows file names cannot contain
            // colons.
            var dlg = new SaveFileDialog
            {
                InitialDirectory = path,
                DefaultExt = ".pdf",
                Filter = "PDF (.pdf)|*.pdf",
                FileName =
                    $"{ExportItem.Description}_Orientacion_{OrientationItem}_Creado_{DateTime.Now:yyyy-MM-ddTHH-mm-ss}"
            };

            // Owned by the export dialog. ShowDialog returns null or false when the user cancels,
            // which the next check treats the same.
            var result = dlg.ShowDialog(View);
            #endregion

            if (result == null || !result.Value) return;
            View.Status = true;
            View.FileName = dlg.FileName;

            #region { ADD INFO }

            // Reverse lookup in the orientation map: picks the key whose display text equals the
            // selection. If none matches, the key type's default is used.
            ExportItem.OrientationGraph = OrientationGraphAux.EnumToStringMap.Where(x => x.Value.Equals(OrientationItem))
                .Select(x => x.Key).FirstOrDefault();

            #endregion

            #region { SELECT ITEM }

            View.SelectModeExport = ExportItem;
            // Sets the flag on the chosen export object itself, which the view now also
            // references.
            View.SelectModeExport.IsItIncludeclassifiers = IsCheckCla;

            var window = (Window)obj;
            window.DialogResult = true;
            window.Close();

            #endregion
        }

        #endregion

        #region --> Control Logic

        /// <summary>
        /// Selection changes are handled only while there are exports and one is selected.
        /// </summary>
        private bool CanSelChange(object obj)
        {
            return ExportList.Count > 0 && ExportItem != null;
        }

        /// <summary>
        /// Blocks export when the orientation box is shown but nothing is chosen, for example PDF
        /// mode with OrientationItem null. It also needs a non-empty list with a selected export.
        /// </summary>
        private bool CanExport(object obj)
        {
            // Validation : Is Enabled Combobox for Orientation and Null Value, avoid exporting
            return !(VOrientation == Visibility.Visible && OrientationItem == null) &&
                   (ExportList.Count > 0 && ExportItem != null);
        }

        /// <summary>
        /// Unchecks the classifiers option, then shows the checkbox only if the newly selected
        /// export supports it.
        /// </summary>
        private void ExecuteSelChangeCommand(object obj)
        {
            #region { IsCheckCla}

            IsCheckCla = false;
            var status = ExportItem.IsVisibilityCheckboxClassifiers;
            VisibilityIncludeCla = status ? Visibility.Visible : Visibility.Collapsed;

            #endregion
        }

        private void ExecuteExportCommand(object obj)
        {
            #region Variables

            var path = Settings.Default.CompanyRoute + "\\Reportes Tablero";

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            var dlg = new SaveFileDialog
            {
                InitialDirectory = path,
                DefaultExt = ".xlsx",
                Filter = "Libros de Excel (.xlsx)|*.xlsx",
                FileName = $"{ExportItem.Description}_{Initial:dd-MM-yyyy}_{Final:dd-MM-yyyy}"
            };

            // Unlike the PDF path, this dialog is shown without an owner window.
            var result = dlg.ShowDialog();
            #endregion

            #region { Validation: Is null path }

            if (result == null || !result.Value) return;
            View.Status = true;
            View.FileName = dlg.FileName;

            #endregion

            #region { Select Item }

            View.SelectModeExport = ExportItem;
            // As in PDF export, the classifiers choice is stored on the selected export object
            // handed to the view.
            View.SelectModeExport.IsItIncludeclassifiers = IsCheckCla;

            var window = (Window)obj;
            window.DialogResult = true;
            window.Close();


            #endregion
        }

        #endregion

        #endregion
    }
}
