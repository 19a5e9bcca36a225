/*
 * Hosts the export selection dialog. Both public constructors go through the private one, which
 * sets the owner, loads the XAML and resets the results, then attach a view model that receives
 * this window, with or without a start and end date. The close command ends the dialog with a
 * false result, and combo box changes are forwarded to the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;


namespace Tablero_Comercial.UI.Dialogs.SelectExport
{
    /// <summary>
    /// Interaction logic for DialogSelectExportView.xaml
    /// </summary>
    public partial class DialogSelectExportView : Window
    {
        /// <summary>
        /// Result properties read by the caller after the dialog; the private constructor starts
        /// Status at false and FileName empty.
        /// </summary>
        internal Export SelectModeExport { get; set; }

        internal bool Status { get; set; }

        internal string FileName { get; set; }

        private DialogSelectExportView(Window pOwner)
        {
            this.TryToAssignOwner(pOwner);
            InitializeComponent();
            Status = false;
            FileName = String.Empty;
        }

        internal DialogSelectExportView(Window pOwner, List<Export> exports, DateTime Initial, DateTime Final)
            : this(pOwner)
        {
            this.DataContext = new DialogSelectExportViewModel(exports, Initial, Final, this);
        }

        internal DialogSelectExportView(Window pOwner, List<Export> exports)
            : this(pOwner)
        {
            this.DataContext = new DialogSelectExportViewModel(exports, this);
        }

        public void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Hands each change of export to the view model, which clears the classifier tick and
        /// shows or hides its checkbox for the new export.
        /// </summary>
        private void ComboBoxExport_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Runs only when the DataContext is this dialog's view model and its command allows
            // it; otherwise the change is ignored.
            if (DataContext is DialogSelectExportViewModel vm && vm.SelectChangedCommand?.CanExecute(null) == true)
                vm.SelectChangedCommand.Execute(null);
        }
    }

    /// <summary>
    /// Pairs a graph orientation with its shown name.
    /// </summary>
    internal class OrientationPar
    {
        public OrientationGraph OrientationGraph { get; set; }
        public string Name { get; set; }
    }
}
