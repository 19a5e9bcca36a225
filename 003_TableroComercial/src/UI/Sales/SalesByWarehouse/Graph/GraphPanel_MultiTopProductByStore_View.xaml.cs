/*
 * Code-behind for a WPF window that shows a multi-store top-product chart panel. The parameterized
 * constructor positions the window relative to an optional owner, then builds the view model from
 * the representation ID, selected warehouses, product sales, PDF permission and top count, and
 * sets it as DataContext. Window_DataContextChanged keeps one PropertyChanged subscription on the
 * current view model. Whenever CollectionOf_Graph is reported, ViewModel_PropertyChanged hands the
 * window's ListViewGraphs element to the view model.
 */
namespace Tablero_Comercial.UI.Sales.SalesByWarehouse.Graph
{
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows;

    using Entities.Domain;

    public partial class GraphPanel_MultiTopProductByStore_View
    {
        #region Attributtes
        /// <summary>
        /// Typed view model reference; it also tracks which instance currently holds the
        /// PropertyChanged subscription.
        /// </summary>
        private GraphPanel_MultiTopProductByStore_ViewModel _viewModel;
        #endregion
        #region Builders

        /// <summary>
        /// Constructor del objeto
        /// </summary>
        public GraphPanel_MultiTopProductByStore_View()
        {
            // Loads the XAML, so named elements such as ListViewGraphs exist; the other
            // constructor chains here first.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor del objeto
        /// </summary>
        /// <param name="ID_Representation"></param>
        /// <param name="ListOf_Warehouse_Select"></param>
        /// <param name="ListOf_ProductWithSales"></param>
        /// <param name="permissionPDF"></param>
        /// <param name="Owner"></param>
        /// <param name="TopCount"></param>
        internal GraphPanel_MultiTopProductByStore_View(int ID_Representation, List<SelectItem> ListOf_Warehouse_Select, List<ProductWarehouse> ListOf_ProductWithSales, bool permissionPDF, Window Owner, int TopCount = 10) : this()
        {
            try
            {
                if (Owner == null)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    // Setting Owner can throw InvalidOperationException, which the catch below
                    // turns into screen centering.
                    this.Owner = Owner;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            catch (System.InvalidOperationException ex)
            {
                System.Console.WriteLine("Mensaje: " + ex.Message + " Source: " + ex.Source);
                // se deja centrado en pantalla
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Se inicializa el objeto
            this.DataContext = new GraphPanel_MultiTopProductByStore_ViewModel(ID_Representation, ListOf_Warehouse_Select, ListOf_ProductWithSales, permissionPDF, TopCount);
            // The cast gives null if DataContext is not this view model type.
            _viewModel = this.DataContext as GraphPanel_MultiTopProductByStore_ViewModel;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Desvincular manejador anterior (si existe)
            if (_viewModel != null)
            {
                // Detaching first stops a replaced view model from still calling into this window,
                // and avoids a double subscription.
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            // Actualizar referencia y enlazar si no es null
            _viewModel = DataContext as GraphPanel_MultiTopProductByStore_ViewModel;
            if (_viewModel != null)
            {
                // Raising CollectionOf_Graph straight away runs the handler now, so the view model
                // gets ListViewGraphs without waiting for its own change.
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;

                (DataContext as GraphPanel_MultiTopProductByStore_ViewModel).OnPropertyChanged(nameof(GraphPanel_MultiTopProductByStore_ViewModel.CollectionOf_Graph));
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property name is ignored.
            if (e.PropertyName == nameof(GraphPanel_MultiTopProductByStore_ViewModel.CollectionOf_Graph))
            {
                (DataContext as GraphPanel_MultiTopProductByStore_ViewModel).ListViewGraphs = ListViewGraphs;
            }
        }
        #endregion
    }
}
