/*
 * Replaces the main content area, or opens a modal report dialog, according to the string passed
 * as the command parameter. Each run first disposes and clears the owner's SelectedViewModel and
 * resets MainViewModel.Instance.StatusProcededData, then looks for a visible MainView to act as
 * dialog owner. Names of in-place screens get a fresh view model. A few report names open a dialog
 * kept in a property, so its view model carries over to the next run. Group names and unknown
 * strings leave the content empty. Enablement follows CommandManager.RequerySuggested plus an
 * optional predicate.
 */
using System;
using System.Windows.Input;
using Tablero_Comercial.UI.Analysis.AgentABC;
using Tablero_Comercial.UI.Analysis.CustomerABC;
using Tablero_Comercial.UI.Analysis.CustomerAnalysis;
using Tablero_Comercial.UI.Analysis.MaxMinInventoryAnalysis;
using Tablero_Comercial.UI.Analysis.ProductABC;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Collection.CollectionOfThePeriod;
using Tablero_Comercial.UI.Collection.CollectionStatus;
using Tablero_Comercial.UI.Dashboard.CollectionIndicators;
using Tablero_Comercial.UI.Dashboard.SalesandTops;
using Tablero_Comercial.UI.Dashboard.SalesIndicators;
using Tablero_Comercial.UI.Inventory.InventoryReport;
using Tablero_Comercial.UI.Inventory.IntentoryByWarehouse;
using Tablero_Comercial.UI.Inventory.KardexProducts;
using Tablero_Comercial.UI.Inventory.LowRotationProduct;
using Tablero_Comercial.UI.Inventory.MaximusMinimous;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Purchase.PurchaseReport;
using Tablero_Comercial.UI.Sales.DaySales;
using Tablero_Comercial.UI.Sales.PriceList;
using Tablero_Comercial.UI.Sales.SalesByWarehouse;
using Tablero_Comercial.UI.Sales.SalesReport;

namespace Tablero_Comercial.Core.Commands
{
    class UpdateViewCommand : ICommand
    {
        /// <summary>
        /// The owner whose SelectedViewModel each run replaces.
        /// </summary>
        private readonly ViewModelBase _viewModel;

        private readonly Predicate<object> _canExecuteAction;

        /// <summary>
        /// These dialog views persist between runs: each is built on first use, rebuilt from its
        /// own view model after a dialog that returns true, and cleared after one that does not.
        /// </summary>
        public KardexProductsView KardexProductsView { get; set; }
        public InventoryReportView InventoryReportView { get; set; }

        public InventoryByWarehouseView InventoryByWarehouseView { get; set; }

        public SalesReportView SalesReportView { get; set; }
        public DaySalesView DaySalesView { get; set; }
        public PurchaseReportView PurchaseReportView { get; set; }

        public ReportCollectionStatusView ReportCollectionStatusView { get; set; }

        public UpdateViewCommand(ViewModelBase viewModel)
        {
            _viewModel = viewModel;
            _canExecuteAction = null;
        }

        /// <summary>
        /// The predicate receives the raw parameter, so it can enable only some view names.
        /// </summary>
        public UpdateViewCommand(ViewModelBase viewModel, Predicate<object> canExecuteAction)
        {
            _viewModel = viewModel;
            _canExecuteAction = canExecuteAction;
        }

        /// <summary>
        /// The handler is attached straight to CommandManager.RequerySuggested, so CanExecute is
        /// checked again whenever WPF suggests a requery, with no explicit raise method.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate leaves the command always enabled.
            return _canExecuteAction == null || _canExecuteAction(parameter);
        }

        public void Execute(object parameter)
        {

            // Disposing before clearing frees the previous screen even when the case below assigns
            // nothing new, as with "Dashboard" or the dialog cases, which leave the content area
            // empty.
            _viewModel.SelectedViewModel?.Dispose();
            _viewModel.SelectedViewModel = null;

            // The main view model's StatusProcededData flag is reset on every navigation, before
            // the new screen is chosen.
            MainViewModel.Instance.StatusProcededData = false;

            // The first visible MainView in the application's window list becomes the owner passed
            // to the dialog constructors; if none is visible, null is passed.
            MainView MainView = null;
            foreach (System.Windows.Window item in System.Windows.Application.Current.Windows)
            {
                if (item.IsVisible)
                {
                    if (item is MainView)
                    {
                        MainView = item as MainView;
                        break;
                    }
                }
            }

            // The parameter is compared as a string; a non-string parameter becomes null, matches
            // no case and reaches default, leaving no selected view model.
            switch (parameter as string)
            {
                // Group headers such as "Dashboard" and "Utility" select nothing, so the content
                // stays cleared.
                case "Dashboard":
                    break;
                case "SalesandTops":
                    // In-place screens get a new view model on every run; the one from the
                    // previous run was disposed above.
                    _viewModel.SelectedViewModel = new SalesandTopsViewModel();
                    break;
                case "SalesIndicators":
                    _viewModel.SelectedViewModel = new SalesIndicatorsViewModel();
                    break;
                case "CollectionIndicators":
                    _viewModel.SelectedViewModel = new CollectionIndicatorsViewModel();
                    break;
                case "Utility":
                    break;
                case "DocumentUtility":
                    // These five report names share BaseReportViewModel and pass the name itself
                    // as its argument, the only thing that tells them apart here.
                    _viewModel.SelectedViewModel = new BaseReportViewModel(parameter);
                    break;
                case "ProductProfit":
                    _viewModel.SelectedViewModel = new BaseReportViewModel(parameter);
                    break;
                case "ProfitperCustomer":
                    _viewModel.SelectedViewModel = new BaseReportViewModel(parameter);
                    break;
                case "ProfitperAgent":
                    _viewModel.SelectedViewModel = new BaseReportViewModel(parameter);
                    break;
                case "AnnualCustomerProfit":
                    _viewModel.SelectedViewModel = new BaseReportViewModel(parameter);
                    break;
                // Dialog cycle, repeated for the other modal reports: create the view once with
                // the MainView owner and show it modally. On true, build a new view around the
                // current view model so the next run reuses it. On false, cancel the view model's
                // global token, drop the stored view and reset any cursor override.
                case "PurchaseReport":
                    if (PurchaseReportView == null)
                    {
                        PurchaseReportView = new PurchaseReportView(MainView);
                    }

                    // ShowDialog blocks here until the dialog closes; a closed window cannot be
                    // shown again, which is why the true branch replaces the stored view instead
                    // of keeping it.
                    if ((bool)PurchaseReportView.ShowDialog())
                    {
                        // Unlike the other dialog cases, this constructor receives only the view
                        // model, not the MainView owner.
                        PurchaseReportView = new PurchaseReportView(PurchaseReportView.DataContext as PurchaseReportViewModel);
                    }
                    else
                    {
                        (PurchaseReportView.DataContext as PurchaseReportViewModel).CancelGlobalToken();
                        // Clearing the property makes the next run take the creation branch above.
                        PurchaseReportView = null;
                        // Resetting Mouse.OverrideCursor brings back the normal pointer in case a
                        // busy cursor was set while the dialog ran.
                        Mouse.OverrideCursor = null;
                    }
                    break;
                case "SalesReport":
                    if (SalesReportView == null)
                    {
                        SalesReportView = new SalesReportView(MainView);
                    }

                    if ((bool)SalesReportView.ShowDialog())
                    {
                        // The rebuilt view keeps both the owner and the previous view model.
                        SalesReportView = new SalesReportView(MainView, SalesReportView.DataContext as SalesReportViewModel);
                    }
                    else
                    {
                        (SalesReportView.DataContext as SalesReportViewModel).CancelGlobalToken();
                        SalesReportView = null;
                        Mouse.OverrideCursor = null;
                    }
                    break;
                case "SalesByWarehouseReport":
                    _viewModel.SelectedViewModel = new SalesByWarehouseViewModel();
                    break;
                case "PriceList":
                    _viewModel.SelectedViewModel = new PriceListViewModel();
                    break;
                case "DaySales":
                    if (DaySalesView == null)
                    {
                        DaySalesView = new DaySalesView(MainView);
                    }

                    if ((bool)DaySalesView.ShowDialog())
                    {
                        // Rebuilt with the owner and the view model just used, ready for the next
                        // "DaySales" run.
                        DaySalesView = new DaySalesView(MainView, DaySalesView.DataContext as DaySalesViewModel);
                    }
                    else
                    {
                        (DaySalesView.DataContext as DaySalesViewModel).CancelGlobalToken();
                        DaySalesView = null;
                        Mouse.OverrideCursor = null;
                    }
                    break;

                // The case name "ProductStagnation" differs from the name of the view model it
                // selects.
                case "ProductStagnation":
                    _viewModel.SelectedViewModel = new LowRotationProductViewModel();
                    break;
                case "MaximusMinimous":
                    _viewModel.SelectedViewModel = new MaximusMinimousViewModel();
                    break;
                case "KardexProducts":
                    if (KardexProductsView == null)
                    {
                        KardexProductsView = new KardexProductsView(MainView);
                    }

                    if ((bool)KardexProductsView.ShowDialog())
                    {
                        KardexProductsView = new KardexProductsView(MainView, KardexProductsView.DataContext as KardexProductsViewModel);
                    }
                    else
                    {
                        (KardexProductsView.DataContext as KardexProductsViewModel).CancelGlobalToken();
                        KardexProductsView = null;
                        Mouse.OverrideCursor = null;
                    }
                    break;
                case "InventoryReport":

                    if (InventoryReportView == null)
                    {
                        InventoryReportView = new InventoryReportView(MainView);
                    }

                    if ((bool)InventoryReportView.ShowDialog())
                    {
                        InventoryReportView = new InventoryReportView(MainView, InventoryReportView.DataContext as InventoryReportViewModel);
                    }
                    else
                    {
                        (InventoryReportView.DataContext as InventoryReportViewModel).CancelGlobalToken();
                        InventoryReportView = null;
                        Mouse.OverrideCursor = null;
                    }
                    break;
                case "InventoryReportByWarehouse":
                    if (InventoryByWarehouseView == null)
                    {
                        InventoryByWarehouseView = new InventoryByWarehouseView(MainView);
                    }

                    if ((bool)InventoryByWarehouseView.ShowDialog())
                    {
                        InventoryByWarehouseView = new InventoryByWarehouseView(MainView, InventoryByWarehouseView.DataContext as InventoryByWarehouseViewModel);
                    }
                    else
                    {
                        (InventoryByWarehouseView.DataContext as InventoryByWarehouseViewModel).CancelGlobalToken();
                        InventoryByWarehouseView = null;
                        Mouse.OverrideCursor = null;
                    }
                    break;
                case "CustomerAnalysis":
                    _viewModel.SelectedViewModel = new CustomerAnalysisViewModel();
                    break;
                case "MaxMinInventoryAnalysis":
                    _viewModel.SelectedViewModel = new MaxMinInventoryAnalysisViewModel();
                    break;
                case "ProductABCReport":
                    _viewModel.SelectedViewModel = new ProductABCViewModel();
                    break;
                case "CustomerABCReport":
                    _viewModel.SelectedViewModel = new CustomerABCViewModel();
                    break;
                case "AgentABCReport":
                    _viewModel.SelectedViewModel = new AgentABCViewModel();
                    break;
                // Section headers select nothing; the content stays empty after the clearing
                // above.
                case "Document":
                case "Product":
                case "Analysis":
                case "Collection":
                    break;
                case "ReportCollectionOfThePeriod":
                    _viewModel.SelectedViewModel = new ReportCollectionOfThePeriodViewModel();
                    break;

                case "ReportCollectionStatus":
                    // Same create, show and rebuild cycle as the other dialogs; on cancel the
                    // dialog's token is cancelled before the view is dropped.
                    if (ReportCollectionStatusView == null)                   
                    {
                        ReportCollectionStatusView = new ReportCollectionStatusView(MainView);
                    }

                    if ((bool)ReportCollectionStatusView.ShowDialog())
                    {
                        ReportCollectionStatusView = new ReportCollectionStatusView(MainView, ReportCollectionStatusView.DataContext as ReportCollectionStatusViewModel);
                    }
                    else
                    {
                        (ReportCollectionStatusView.DataContext as ReportCollectionStatusViewModel).CancelGlobalToken();
                       ReportCollectionStatusView = null;
                        Mouse.OverrideCursor = null;
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
