/*
 * Handles the history grid's view-side behaviour. When the grid's ItemsSource binding updates, the
 * view finds the grid's first inner ScrollViewer and scrolls it back to the top. When the page
 * size selection changes, the view runs the view model's pagination command. The file also defines
 * the record that carries one pagination button's values.
 */
using Tablero_Comercial.Core;
using Tablero_Comercial.Entities.Domain;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;

namespace Tablero_Comercial.UI.Analysis.CustomerCredit.Tabs
{
    /// <summary>
    /// Lógica de interacción para HistoryOfDocumentsView.xaml
    /// </summary>
    public partial class HistoryOfDocumentsView : UserControl
    {
        public HistoryOfDocumentsView()
        {
            InitializeComponent();
        }

        #region Scroll to Top
        /// <summary>
        /// Encontrar el control scroll del datagrid
        /// </summary>
        private static ScrollViewer FindScrollChildOfVisualElement(DependencyObject depObj)
        {
            // Depth-first search: each child's whole subtree is searched before its next sibling.
            // The first ScrollViewer found is returned, or null if there is none.
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child is ScrollViewer)
                    return (ScrollViewer)child;
                else
                {
                    ScrollViewer childOfChild = FindScrollChildOfVisualElement(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void DgvHistory_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // TargetUpdated fires for every bound property of the grid. Only a change of
            // ItemsSource resets the scroll position.
            if (!e.Property.Name.Equals("ItemsSource")) return; // Only properties ItemsSource

            if (sender is DataGrid grid)
                FindScrollChildOfVisualElement(grid)?.ScrollToTop();
        }
        #endregion

        /// <summary>
        /// A new page size rebuilds the pages and shows the first one.
        /// </summary>
        private void Pagination_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing if the DataContext is another type, or if the command reports that it
            // cannot execute.
            if (DataContext is HistoryOfDocumentsViewModel vm && vm.SelectChangePagination.CanExecute(null))
                vm.SelectChangePagination.Execute(null);
        }
    }


    #region Tipo de dato
    class ButtonPaginationDgvContent
    {
        #region Properties
        public int Id { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }

        /// <summary>
        /// These setters are internal, so only code in this assembly can assign the decorations and
        /// the command.
        /// </summary>
        public TextDecorationCollection TxtDecorations { get; internal set; }
        public ICommand ToNumberPageCommandAsReference { get; internal set; }
        #endregion
    }
    #endregion
}
