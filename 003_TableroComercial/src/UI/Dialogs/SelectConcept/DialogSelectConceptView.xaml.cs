/*
 * Dialog that lets the user tick items from a list. The constructor assigns an owner, and the
 * header text names both the second grid column and the window title. It stores the result of
 * Clone for each incoming item before creating the view model, which reads Items. On accept the
 * view model writes the edited list back to Items, and callers read it after a true DialogResult.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Dialogs.SelectConcept
{
    /// <summary>
    /// Lógica de interacción para DialogSelectConceptView.xaml
    /// </summary>
    public partial class DialogSelectConceptView
    {
        #region Initial

        /// <summary>
        /// Holds the cloned items while the dialog is open and is replaced with the grid's list on
        /// accept.
        /// </summary>
        internal System.Collections.Generic.List<SelectItem> Items { get; set; }

        #endregion


        #region Constructor

        internal DialogSelectConceptView(Window pOwner, System.Collections.Generic.List<SelectItem> items,
            string HeaderColumnMain = "Concepto")
        {
            this.TryToAssignOwner(pOwner);

            InitializeComponent();

            // Indexes the second column, so the XAML grid must define at least two columns.
            this.DgvConcept.Columns[1].Header = HeaderColumnMain;

            // Clone Item
            Items = items.Select(item => (SelectItem) item.Clone()).ToList();
            // Must follow the Items assignment, because the view model constructor copies Items
            // into its observable list.
            DataContext = new DialogSelectConceptViewModel(this);

            Title = "Selección de " + HeaderColumnMain;
        }

        #endregion

        #region Controls

        public void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns false
            // to the caller.
            DialogResult = false;
        }
        
        /// <summary>
        /// Drops the column width to zero, forces a layout pass, then restores a star width. This
        /// makes the column remeasure for the newly bound rows instead of keeping its old size.
        /// </summary>
        private void DgvConcept_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            var dgv = (DataGrid) sender;
            dgv.Columns[1].Width = 0;
            dgv.UpdateLayout();
            dgv.Columns[1].Width = new DataGridLength(0.5, DataGridLengthUnitType.Star);
        }

        #endregion
    }
}
