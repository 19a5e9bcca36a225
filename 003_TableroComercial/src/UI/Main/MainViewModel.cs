/*
 * Acts as the main window's view model: it decides which menu entries and groups show from the
 * permission flags in Domain.Authorization and from RuntimeEnvironment settings, shows the user
 * and company labels, and holds the commands the menu binds to. At startup the window calls
 * InducedCompanyOrSQLIfReadyOrRequire, which makes sure the SQL connection works and then routes
 * to ExecuteOpenCompany when no company database is chosen. ExecuteOpenCompany shows the company
 * picker, prepares the database tables, loads the currency and ends in
 * OpenInitialReportOnHomeScreen. That method either sets SelectedViewModel or queues
 * UpdateViewCommand to open a report window. Properties.Settings.Default.CompanyDB and
 * StatusProcededData together gate whether views may open, and the static Instance exposes the
 * most recently built window model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Data.Interfaces;
using System.Windows;
using Tablero_Comercial.Core.Commands;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.UI.Config.SQLConfig;
using Tablero_Comercial.UI.Dashboard.SalesandTops;
using Tablero_Comercial.UI.Company;
using Tablero_Comercial.UI.Config.CurrencySettings;
using Tablero_Comercial.UI.Help;
using Tablero_Comercial.UI.Dashboard.SalesIndicators;
using Tablero_Comercial.UI.Dashboard.CollectionIndicators;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Config.Preference;
using Tablero_Comercial.UI.Config.PermissionProfilesConfig;
using Tablero_Comercial.Domain;
using Tablero_Comercial.UI.Analysis.CustomerAnalysis;
using Tablero_Comercial.UI.Collection.CollectionOfThePeriod;
using Tablero_Comercial.UI.Analysis.ProductABC;
using Tablero_Comercial.UI.Analysis.CustomerABC;
using Tablero_Comercial.UI.Analysis.AgentABC;
using Tablero_Comercial.UI.Inventory.LowRotationProduct;
using Tablero_Comercial.UI.Inventory.MaximusMinimous;
using Tablero_Comercial.UI.Sales.SalesByWarehouse;
using Tablero_Comercial.UI.Sales.PriceList;

namespace Tablero_Comercial.UI.Main
{
    /// <summary>
    /// View model for the main window; the parameterized constructors are the ones that wire up
    /// commands and repositories.
    /// </summary>
    class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Owner window passed to the constructors; the SQL configuration and help dialogs are
        /// parented to it.
        /// </summary>
        public Window WinTeam;
        
        /// <summary>
        /// Assigned as the last step of both parameterized constructors, so it points to the most
        /// recently built main window model; the parameterless constructor leaves it untouched.
        /// </summary>
        public static MainViewModel Instance { get; set; }
        /// <summary>
        /// Reset to false by the constructors and by CleanView; CanOpenView only allows opening
        /// views while it is false.
        /// </summary>
        public bool StatusProcededData { get; set; }
        #region Access

        /// <summary>
        /// The getter reads the permission flag on every call, so the result always reflects the
        /// current Authorization state. The setter ignores the assigned value and only raises
        /// PropertyChanged, so assigning anything forces bindings to read the getter again, for
        /// example after permissions reload. The other V_ properties follow the same pattern.
        /// </summary>
        public Visibility V_SalesAndTops
        {
            get {
                if (!Domain.Authorization.A_Dash_SalesAndTops.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_SalesAndTops"); }
        }
        public Visibility V_SalesIndicators
        {
            get {
                if (!Domain.Authorization.A_Dash_SalesIndicators.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_SalesIndicators"); }
        }

        public Visibility V_CollectionIndicators
        {
            get {
                if (!Domain.Authorization.A_Dash_CollectionIndicators.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_CollectionIndicators"); }
        }

        /// <summary>
        /// Group header for the dashboard menu: it is collapsed only when all three dashboard
        /// permissions are missing. For example, if only SalesIndicators is granted, the header
        /// stays visible.
        /// </summary>
        public Visibility V_Dashboard
        {
            get {
                if (!Domain.Authorization.A_Dash_SalesAndTops.Access
                    && !Domain.Authorization.A_Dash_SalesIndicators.Access
                    && !Domain.Authorization.A_Dash_CollectionIndicators.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_Dashboard"); }
        }

        public Visibility V_DocumentUtility
        {
            get {
                if (!Domain.Authorization.A_DocumentUtiliy.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_DocumentUtility"); }
        }

        public Visibility V_ProductProfit
        {
            get {
                if (!Domain.Authorization.A_ProductProfit.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_ProductProfit"); }
        }

        public Visibility V_ProfitperCustomer
        {
            get {
                if (!Domain.Authorization.A_ProfitperCustomer.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_ProfitperCustomer"); }
        }

        public Visibility V_ProfitperAgent
        {
            get {
                if (!Domain.Authorization.A_ProfitperAgent.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_ProfitperAgent"); }
        }

        public Visibility V_AnnualCustomerProfit
        {
            get {
                if (!Domain.Authorization.A_AnnualCustomerProfit.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_AnnualCustomerProfit"); }
        }

        /// <summary>
        /// Utility group header, visible when at least one of the five profit or utility reports is
        /// granted.
        /// </summary>
        public Visibility V_Utility
        {
            get {
                if (!Domain.Authorization.A_DocumentUtiliy.Access
                    && !Domain.Authorization.A_ProductProfit.Access
                    && !Domain.Authorization.A_ProfitperCustomer.Access
                    && !Domain.Authorization.A_ProfitperAgent.Access
                    && !Domain.Authorization.A_AnnualCustomerProfit.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_Utility"); }
        }

        public Visibility V_PurchaseReport
        {
            get {
                if (!Domain.Authorization.A_PurchaseReport.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_PurchaseReport"); }
        }
        /// <summary>
        /// Same flag as V_PurchaseReport, because the purchase group contains just that one entry,
        /// so the header and the item always show or hide together.
        /// </summary>
        public Visibility V_Purchase
        {
            get {
                if (!Domain.Authorization.A_PurchaseReport.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_Purchase"); }
        }

        public Visibility V_SalesReport
        {
            get {
                if (!Domain.Authorization.A_SalesReport.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_SalesReport"); }
        }

        public Visibility V_SalesByWarehouseReport
        {
            get {
                if (!Domain.Authorization.A_SalesByWarehouse.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_SalesByWarehouseReport"); }
        }

        public Visibility V_PriceList
        {
            get {
                if (!Domain.Authorization.A_PriceList.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_PriceList"); }
        }

        public Visibility V_DaySalesReport
        {
            get {
                if (!Domain.Authorization.A_DaySales.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_DaySalesReport"); }
        }

        /// <summary>
        /// Sales group header: collapsed only when the sales report, sales by warehouse, price list
        /// and day sales permissions are all absent.
        /// </summary>
        public Visibility V_Sales
        {
            get {
                if (!Domain.Authorization.A_SalesReport.Access &&
                    !Domain.Authorization.A_SalesByWarehouse.Access &&
                    !Domain.Authorization.A_PriceList.Access &&
                    !Domain.Authorization.A_DaySales.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_Sales"); }
        }

        public Visibility V_RCollectionOfThePeriod
        {
            get {
                if (!Domain.Authorization.A_ReportCollectionOfThePeriod.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_RCollectionOfThePeriod"); }
        }

        public Visibility V_RCollectionStatus
        {
            get {
                if (!Domain.Authorization.A_ReportCollectionStatus.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_RCollectionStatus"); }
        }

        /// <summary>
        /// Collection group header, visible if either collection report is granted.
        /// </summary>
        public Visibility V_Collection
        {
            get {
                if (!Domain.Authorization.A_ReportCollectionOfThePeriod.Access &&
                    !Domain.Authorization.A_ReportCollectionStatus.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_Collection"); }
        }

        public Visibility V_ProductStagnation
        {
            get {
                if (!Domain.Authorization.A_LowRotationProduct.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_ProductStagnation"); }
        }

        public Visibility V_MaximusMinimous
        {
            get {
                if (!Domain.Authorization.A_MaximusMinimous.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_MaximusMinimous"); }
        }

        public Visibility V_KardexProducts
        {
            get {
                if (!Domain.Authorization.A_KardexProducts.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_KardexProducts"); }
        }

        public Visibility V_InventoryReport
        {
            get {
                if (!Domain.Authorization.A_InventoryReport.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_InventoryReport"); }
        }

        public Visibility V_InventoryReportByWarehouse
        {
            get {
                if (!Domain.Authorization.A_InventoryReportByWarehouse.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_InventoryReportByWarehouse"); }
        }

        /// <summary>
        /// Inventory group header, collapsed only when all five inventory permissions are denied.
        /// </summary>
        public Visibility V_Inventory
        {
            get {
                if (!Domain.Authorization.A_LowRotationProduct.Access &&
                    !Domain.Authorization.A_MaximusMinimous.Access &&
                    !Domain.Authorization.A_KardexProducts.Access &&
                    !Domain.Authorization.A_InventoryReport.Access &&
                    !Domain.Authorization.A_InventoryReportByWarehouse.Access) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_Inventory"); }
        }

        /// <summary>
        /// Uses ?. and compares to true, so a null permission entry and a false Access both
        /// collapse the item. The analysis properties below share this form.
        /// </summary>
        public Visibility V_CustomerAnalysisViewModel
        {
            get {
                if (Domain.Authorization.A_CustomerAnalysis?.Access != true) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_CustomerAnalysisViewModel"); }
        }

        public Visibility V_MaxMinInventoryAnalysis
        {
            get {
                if (Domain.Authorization.A_MaxMinInventoryAnalysis?.Access != true) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_MaxMinInventoryAnalysis"); }
        }

        public Visibility V_ProductABCReport
        {
            get {
                if (Domain.Authorization.A_ProductABCReport?.Access != true) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set {
                OnPropertyChanged("V_ProductABCReport");
            }
        }

        public Visibility V_CustomerABCReport
        {
            get {
                if (Domain.Authorization.A_CustomerABCReport?.Access != true) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_CustomerABCReport"); }
        }

        public Visibility V_AgentABCReport
        {
            get {
                if (Domain.Authorization.A_AgentABCReport?.Access != true) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_AgentABCReport"); }
        }

        /// <summary>
        /// Analysis group header: null or false on all five analysis permissions collapses it, and
        /// any single true shows it.
        /// </summary>
        public Visibility V_Analysis
        {
            get {
                if (Domain.Authorization.A_MaxMinInventoryAnalysis?.Access != true
                    && Domain.Authorization.A_CustomerAnalysis?.Access != true
                    && Domain.Authorization.A_ProductABCReport?.Access != true
                    && Domain.Authorization.A_CustomerABCReport?.Access != true
                    && Domain.Authorization.A_AgentABCReport?.Access != true) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { OnPropertyChanged("V_Analysis"); }
        }

        /// <summary>
        /// Shown only for user level 1, the same level ExecuteConfigUserCommand checks before
        /// opening the permission profiles dialog.
        /// </summary>
        public Visibility VisibilityProfile
        {
            get {
                if (RuntimeEnvironment.LevelUser != 1) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Depends on RuntimeEnvironment.AccessSQLConfig rather than on Domain.Authorization.
        /// </summary>
        public Visibility VisibilitySQL
        {
            get {
                if (!RuntimeEnvironment.AccessSQLConfig) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public Visibility VisibilityCurrency
        {
            get {
                if (!RuntimeEnvironment.AccessCurrencyConfig) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Always visible; preferences are not gated by any permission.
        /// </summary>
        public Visibility VisibilityPreference
        {
            get {
                return Visibility.Visible;
            }
        }

        #endregion

        #region Properties

        string _User;
        /// <summary>
        /// Raises PropertyChanged only when the value actually differs from the stored one.
        /// </summary>
        public string User
        {
            get { return _User; }
            set {
                if (value != _User) {
                    _User = value;
                    OnPropertyChanged("User");
                }
            }
        }
        string _Company;
        /// <summary>
        /// Stores the name wrapped in square brackets for display, so a name "Ventas" is kept and
        /// shown as "[Ventas]".
        /// </summary>
        public string Company
        {
            get { return _Company; }
            set {
                if (value != _Company) {
                    _Company = "[" + value + "]";
                    OnPropertyChanged("Company");
                }
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Typed as ICommand, but the methods below cast it back to UpdateViewCommand to reach the
        /// report window references it keeps. CanOpenView decides whether it can execute.
        /// </summary>
        public ICommand UpdateViewCommand { get; }
        /// <summary>
        /// Async command; the parameter it receives is passed to CompanyView as the owner window.
        /// </summary>
        public ICommand OpenCompanyCommand { get; }
        /// <summary>
        /// Receives the clicked ListBoxItem; the item's Name selects which settings dialog opens.
        /// </summary>
        public ICommand ConfigUserCommand { get; }
        #endregion

        #region Repositories

        /// <summary>
        /// Created in the parameterized constructors; they stay null when the parameterless
        /// constructor is used.
        /// </summary>
        readonly ISqlConfigRepository sqlConfigRepository;
        readonly ICompanyRepository companyRepository;
        readonly ICurrencyRepository currencyRepository;
        #endregion
        /// <summary>
        /// Leaves commands, repositories and WinTeam null and does not set Instance, so the
        /// connection, company and settings methods cannot run on an instance built this way.
        /// </summary>
        public MainViewModel() { }
        /// <summary>
        /// Stores the owner window, creates the repositories, wires the commands to this instance
        /// and loads the user name from settings. Instance is published only after the object is
        /// fully set up.
        /// </summary>
        public MainViewModel(MainView WinTeam)
        {
            this.WinTeam = WinTeam;
            StatusProcededData = false;
            sqlConfigRepository = new SQlConfigRepository();
            companyRepository = new CompanyRepository();
            currencyRepository = new CurrencyRepository();
            UpdateViewCommand = new UpdateViewCommand(this, CanOpenView);
            OpenCompanyCommand = new ViewModelCommandAsync(ExecuteOpenCompany);
            ConfigUserCommand = new ViewModelCommand(ExecuteConfigUserCommand);

            SetUser();
            Instance = this;
        }
        /// <summary>
        /// Same setup as the other constructor, plus a preselected view. Because SelectedViewModel
        /// is then non-null, ReanudateifRequire will not replace it with the home screen report.
        /// </summary>
        public MainViewModel(MainView WinTeam, ViewModelBase SelectedViewModel)
        {
            this.WinTeam = WinTeam;
            StatusProcededData = false;
            sqlConfigRepository = new SQlConfigRepository();
            companyRepository = new CompanyRepository();
            currencyRepository = new CurrencyRepository();
            UpdateViewCommand = new UpdateViewCommand(this, CanOpenView);
            OpenCompanyCommand = new ViewModelCommandAsync(ExecuteOpenCompany);
            ConfigUserCommand = new ViewModelCommand(ExecuteConfigUserCommand);
            SetUser();
            this.SelectedViewModel = SelectedViewModel;
            Instance = this;
        }

        /// <summary>
        /// Checks the connection twice. If the first check fails, the current view is cleared and
        /// the modal SQL dialog blocks until it closes; the second check then sees whatever
        /// configuration the dialog saved. The company picker opens only when the connection now
        /// works and no company database has been chosen. If the connection still fails, the method
        /// just returns. Each check calls the server again.
        /// </summary>
        public async Task InducedCompanyOrSQLIfReadyOrRequire(MainView MV)
        {
            if (!await IsCompleteConfiguration()) {
                CleanView();
                SQLConfigView view = new SQLConfigView(MV);
                view.ShowDialog();
            }
            if (await IsCompleteConfiguration() && Properties.Settings.Default.CompanyDB == string.Empty) {
                await ExecuteOpenCompany(MV);
            }
        }
        /// <summary>
        /// Resumes the main window after it is reshown. With no company chosen it opens the company
        /// picker. Otherwise it reopens the first report window the command still holds, in this
        /// fixed order: Kardex, inventory, purchase, sales, collection status. Only one branch
        /// runs. Dispatcher.Invoke runs the command synchronously on the UI thread, and the Owner
        /// is reassigned to MV beforehand so the window is tied to the current main window. When no
        /// window is held and no view is selected, it falls back to the home screen report.
        /// </summary>
        public async Task ReanudateifRequire(MainView MV)
        {
            if (Properties.Settings.Default.CompanyDB == string.Empty) {
                await ExecuteOpenCompany(MV);
            }
            else if ((UpdateViewCommand as UpdateViewCommand).KardexProductsView != null) {
                (UpdateViewCommand as UpdateViewCommand).KardexProductsView.Owner = MV;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    (UpdateViewCommand as UpdateViewCommand).Execute("KardexProducts");
                }));
            }
            else if ((UpdateViewCommand as UpdateViewCommand).InventoryReportView != null) {
                (UpdateViewCommand as UpdateViewCommand).InventoryReportView.Owner = MV;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    UpdateViewCommand.Execute("InventoryReport");
                }));
            }
            else if ((UpdateViewCommand as UpdateViewCommand).PurchaseReportView != null) {
                (UpdateViewCommand as UpdateViewCommand).PurchaseReportView.Owner = MV;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    UpdateViewCommand.Execute("PurchaseReport");
                }));
            }
            else if ((UpdateViewCommand as UpdateViewCommand).SalesReportView != null) {
                (UpdateViewCommand as UpdateViewCommand).SalesReportView.Owner = MV;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    UpdateViewCommand.Execute("SalesReport");
                }));
            }
            else if ((UpdateViewCommand as UpdateViewCommand).ReportCollectionStatusView != null) {
                (UpdateViewCommand as UpdateViewCommand).ReportCollectionStatusView.Owner = MV;
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    UpdateViewCommand.Execute("ReportCollectionStatus");
                }));
            }
            else if (SelectedViewModel == null) {
                OpenInitialReportOnHomeScreen();
            }
        }

        /// <summary>
        /// Turns the saved home screen preference number into a view. Each factory checks its
        /// permission and returns a new view model, or null when access is denied. The reports that
        /// open in their own windows (7, 8, 9, 10, 13, 15, 21 and 22) instead queue
        /// UpdateViewCommand with InvokeAsync and return null, so the main content is cleared and
        /// the window opens after the current UI work finishes. For example, preference 3 with
        /// ProductProfit access sets BaseReportViewModel("ProductProfit"), while preference 8 sets
        /// null and queues "SalesReport". Because the dictionary holds factories, only the chosen
        /// entry constructs anything.
        /// </summary>
        internal void OpenInitialReportOnHomeScreen()
        {
            int widget = Properties.Settings.Default.Preference_Global_ReportOnHomeScreen;
            Dictionary<int, Func<ViewModelBase>> mapping = new Dictionary<int, Func<ViewModelBase>> {
                { 1, () => Domain.Authorization.A_Dash_SalesAndTops.Access  ? new SalesandTopsViewModel() : null },
                { 2, () => Domain.Authorization.A_DocumentUtiliy.Access ? new BaseReportViewModel("DocumentUtility") : null },
                { 3, () => Domain.Authorization.A_ProductProfit.Access ? new BaseReportViewModel("ProductProfit") : null },
                { 4, () => Domain.Authorization.A_ProfitperAgent.Access ? new BaseReportViewModel("ProfitperAgent") : null },
                { 5, () => Domain.Authorization.A_ProfitperCustomer.Access ? new BaseReportViewModel("ProfitperCustomer") : null },
                { 6, () => Domain.Authorization.A_AnnualCustomerProfit.Access ? new BaseReportViewModel("AnnualCustomerProfit") : null },
                 { 7, () => {
                     if (Domain.Authorization.A_PurchaseReport.Access) {
                         Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                             UpdateViewCommand.Execute("PurchaseReport");
                         }));
                     }
                     return null;
                 }
                },
                 { 8, () => {
                     if (Domain.Authorization.A_SalesReport.Access) {
                         Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                             UpdateViewCommand.Execute("SalesReport");
                         }));
                     }
                     return null;
                 }
                },
                 { 9, () => {
                     if (Domain.Authorization.A_InventoryReport.Access) {
                         Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                             UpdateViewCommand.Execute("InventoryReport");
                         }));
                     }
                     return null;
                 }
                },
                 { 10, () => {
                     if (Domain.Authorization.A_KardexProducts.Access) {
                         Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                             UpdateViewCommand.Execute("KardexProducts");
                         }));
                     }
                     return null;
                 }
                },
                { 11, () => Domain.Authorization.A_LowRotationProduct.Access ? new LowRotationProductViewModel() : null },
                { 12, () => Domain.Authorization.A_MaximusMinimous.Access ? new MaximusMinimousViewModel() : null },
                 { 13, () => {
                     if (Domain.Authorization.A_InventoryReportByWarehouse.Access) {
                         Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                             UpdateViewCommand.Execute("InventoryReportByWarehouse");
                         }));
                     }
                     return null;
                 }
                },
                { 14, () => Domain.Authorization.A_SalesByWarehouse.Access ? new SalesByWarehouseViewModel() : null },
                 { 15, () => {
                     if (Domain.Authorization.A_DaySales.Access) {
                         Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                             UpdateViewCommand.Execute("DaySales");
                         }));
                     }
                     return null;
                 }
                },
                { 16, () => Domain.Authorization.A_PriceList.Access ? new PriceListViewModel() : null },
                { 17, () => Domain.Authorization.A_Dash_SalesIndicators.Access ? new SalesIndicatorsViewModel() : null },
                { 18, () => Domain.Authorization.A_Dash_CollectionIndicators.Access ? new CollectionIndicatorsViewModel() : null },
                { 19, () => Domain.Authorization.A_CustomerAnalysis?.Access == true ? new CustomerAnalysisViewModel() : null },
                { 20, () => Domain.Authorization.A_ReportCollectionOfThePeriod.Access ? new ReportCollectionOfThePeriodViewModel() : null },
                 { 21, () => {
                     if (Domain.Authorization.A_ReportCollectionStatus.Access) {
                         Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                             UpdateViewCommand.Execute("ReportCollectionStatus");
                         }));
                     }
                     return null;
                 }
                },
                 { 22, () => {
                     if (Domain.Authorization.A_MaxMinInventoryAnalysis?.Access == true) {
                         Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                             UpdateViewCommand.Execute("MaxMinInventoryAnalysis");
                         }));
                     }
                     return null;
                 }
                },
                { 23, () => Domain.Authorization.A_ProductABCReport?.Access == true? new ProductABCViewModel() : null },
                { 24, () => Domain.Authorization.A_CustomerABCReport?.Access == true? new CustomerABCViewModel() : null },
                { 25, () => Domain.Authorization.A_AgentABCReport?.Access == true? new AgentABCViewModel() : null }
            };

            // A number with no entry, such as 0 or 26, leaves SelectedViewModel as it was.
            if (mapping.TryGetValue(widget, out Func<ViewModelBase> getInstance))
                SelectedViewModel = getInstance();
        }

        /// <summary>
        /// Views can open only when no data processing is flagged and a company database is set.
        /// While CompanyDB is empty, for instance right after startup, this returns false, so
        /// UpdateViewCommand reports it cannot execute.
        /// </summary>
        private bool CanOpenView(object obj)
        {
            return StatusProcededData == false
                && Properties.Settings.Default.CompanyDB != string.Empty;
        }
        private void SetUser()
        {
            // Read once at construction; later changes to the setting are not picked up unless
            // this runs again.
            User = Properties.Settings.Default.UserSDK;
        }
        private void SetCompanyName()
        {
            // Goes through the Company setter, so the stored label gets the surrounding brackets.
            this.Company = Properties.Settings.Default.CompanyName;
        }

        /// <summary>
        /// Disposes the current view model before dropping it, and clears the Kardex window
        /// reference so ReanudateifRequire will not reopen it. Resetting StatusProcededData lets
        /// CanOpenView allow views again once a company is set.
        /// </summary>
        private void CleanView()
        {
            (UpdateViewCommand as UpdateViewCommand).KardexProductsView = null;
            SelectedViewModel?.Dispose();
            SelectedViewModel = null;
            StatusProcededData = false;
        }
        /// <summary>
        /// Clears the current view first, so the previous company's report is gone even if the
        /// picker is later cancelled. Only a confirmed picker (ShowDialog returning true) goes on
        /// to set the label, prepare the database, load the currency and open the home report.
        /// </summary>
        private async Task ExecuteOpenCompany(object obj)
        {
            CleanView();
            if (await IsCompleteConfiguration()) {
                CompanyView view = new CompanyView(obj as Window);
                // ShowDialog returns bool?; the cast assumes the dialog sets a result when it
                // closes, and only true continues.
                if ((bool)view.ShowDialog()) {
                    SetCompanyName();
                    // The wait cursor stays on through all database preparation steps until the
                    // currency is loaded.
                    Mouse.OverrideCursor = Cursors.Wait;
                    await companyRepository.GetDecimalCompany();
                    // The table and permission steps run only after the service database is
                    // confirmed created; the permission fill comes last, after all three table
                    // groups exist. On failure a warning is shown, but the currency load and home
                    // report below still run.
                    if (await companyRepository.CreateDataBaseService()) {
                        await companyRepository.CreateTables();
                        await companyRepository.CreateTablesCompany();
                        await companyRepository.CreateTablesPreference();
                        await Authorization.FillMissingDataWarehousePermission();
                    }
                    else {
                        MessageBox.Show("Ocurrió un error en la generación de base de datos del sistema\nValidar con su distribuidor",
                                        "Generación de DB", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    // Runs in both branches above, so the current currency is reloaded for every
                    // confirmed company change.
                    await currencyRepository.GetCurrent();
                    Mouse.OverrideCursor = null;
                    // Runs after the cursor is reset. Window-based reports are queued through the
                    // dispatcher, so they open after this method's current step.
                    OpenInitialReportOnHomeScreen();
                }
            }
            else {
                MessageBox.Show("No se ha establecido la conexión a SQL Server.", "Conexión SQL", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Reads the stored configuration and then tests it against the server on a thread pool
        /// thread, so the UI stays responsive while the wait cursor shows. Returns true only when
        /// the connection test succeeds.
        /// </summary>
        private async Task<bool> IsCompleteConfiguration()
        {
            var config = await sqlConfigRepository.GetConfig();
            bool isCorrect = false;
            Mouse.OverrideCursor = Cursors.Wait;
            // Task.Run with an async lambda returns the inner task, so awaiting it ensures
            // isCorrect is assigned before it is read.
            await Task.Run(async () => {
                isCorrect = await sqlConfigRepository.IsCorrectConnection(config);
            });
            Mouse.OverrideCursor = null;
            return isCorrect;
        }
        /// <summary>
        /// Ignores any parameter that is not a ListBoxItem. It looks up the first visible MainView
        /// and uses it as owner for the currency, preference and profile dialogs; if none is
        /// visible that owner is null. The SQL and help dialogs use WinTeam instead.
        /// </summary>
        private void ExecuteConfigUserCommand(object obj)
        {
            System.Windows.Controls.ListBoxItem Item_selected = obj as System.Windows.Controls.ListBoxItem;
            if (Item_selected != null) {
                Window myWindow = null;
                foreach (var item in Application.Current.Windows) {
                    var win = item as MainView;
                    if (win != null && win.IsVisible) {
                        myWindow = win;
                        break;
                    }
                }
                // SQL and Currency call CleanView first, which disposes and drops the current
                // report before the dialog opens. Preference and help keep the current view. Names
                // not listed here do nothing.
                switch (Item_selected.Name) {
                    case "SQL":
                        CleanView();
                        SQLConfigView viewSQL = new SQLConfigView(WinTeam);
                        viewSQL.ShowDialog();
                        break;
                    case "Currency":
                        CleanView();
                        CurrencySettingsView CRview = new CurrencySettingsView(myWindow);
                        CRview.ShowDialog();
                        break;
                    case "Preference":
                        PreferenceSettingsView view = new PreferenceSettingsView(myWindow);
                        view.ShowDialog();
                        break;
                    case "help":
                        HelpView viewHelp = new HelpView(WinTeam);
                        viewHelp.ShowDialog();
                        break;
                    case "Profile":
                        // Checks the user level again here, so the profile dialog opens only for
                        // level 1 users even if the item is clicked while VisibilityProfile would
                        // hide it.
                        if (RuntimeEnvironment.LevelUser == 1) {
                            PermissionProfilesConfigView viewPP = new PermissionProfilesConfigView(myWindow);
                            viewPP.ShowDialog();
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
