/*
 * Builds a kardex workbook: each product's opening balance and movements in a date and product
 * range, either per product or, in the warehouse kardex, over a warehouse range too.
 * ExecuteReportCommandAsync freezes the chosen options, checks the ranges and asks for a file.
 * GenerateExcel then loads the data from KardexProductRepository and opens the template through
 * Excel Interop. It hands the products to GenerateReportGlobalAsync or GenerateReportStoreAsync,
 * which build each product's rows in ListOfArraysRowsC_Or_L and write them as one block with
 * WriteDataRange. RowsWrittenBySheet keeps the rows used per sheet, so blocks stack; GenerateExcel
 * finally formats columns and saves.
 */
using TelneLin.SDKCom;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Excel = Microsoft.Office.Interop.Excel;
using RuntimeEnvironment = Tablero_Comercial.Domain.RuntimeEnvironment;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    partial class KardexProductsViewModel : ProductViewModelBase
    {
        #region ATRIBUTES *****
        /// <summary>
        /// Backing fields of the option groups for which products to print and for the order of the
        /// movements; CanExeReport asks for one valid choice in each group.
        /// </summary>
        bool _IsChecked_PrintProduct_All;
        bool _IsCheked_PrintProduct_OnlyProductsWithMovement;

        bool _IsChecked_PresentationOrder_ByDate_ModelDoc_Capture;
        bool _IsChecked_PresentationOrder_ByDate_Capture;
        bool _IsChecked_PresentationOrder_ByCapture;

        /// <summary>
        /// Kardex of the run as KardexProductRepository fills it: one entry per product (global,
        /// or the warehouse range added up), per product across all warehouses, and per product
        /// and warehouse. Each entry is the opening row of its product with its movements.
        /// </summary>
        List<Kardex> KardexProducts = new List<Kardex>();
        /// <summary>
        /// Filled by GetReportInventory_MovementsToProductsGlobal, queried alongside the
        /// per-product kardex in the global scope.
        /// </summary>
        List<Kardex> ListedMovementsToProductsGlobal = new List<Kardex>();
        /// <summary>
        /// Filled by the warehouse movements query; GenerateExcel passes it to
        /// GenerateReportStoreAsync, which writes one block per entry, and ListKardex reads it for
        /// the warehouse scope.
        /// </summary>
        List<Kardex> ListedMovementsToProducts = new List<Kardex>();

        /// <summary>
        /// Times the loading of the data, which is then logged by LogActivitiesTimeRepository.
        /// </summary>
        readonly Stopwatch StopwatchAux = new Stopwatch();

        /// <summary>
        /// Template sheet that receives the warehouse kardex; ws receives the global one.
        /// </summary>
        Excel.Worksheet ws2;

        /// <summary>
        /// Rows of the product being written (its opening, its movements, its total and a blank
        /// separator), sent to the sheet by WriteDataRange once the product is complete.
        /// </summary>
        List<object[]> ListOfArraysRowsC_Or_L = new List<object[]>();

        /// <summary>
        /// Rows already written by WriteDataRange on each sheet of the workbook, counted from the
        /// first cell it was given, so every product goes below the previous one.
        /// </summary>
        readonly Dictionary<string, int> RowsWrittenBySheet = new Dictionary<string, int>();

        /// <summary>
        /// Products of the block being written that could not be written; each product starts it
        /// empty.
        /// </summary>
        ConcurrentBag<Kardex> BadProducts = new ConcurrentBag<Kardex>();

        /// <summary>
        /// Currency format of the amount columns when the installed culture uses two currency
        /// decimals; the others take the Mexican peso format.
        /// </summary>
        const string Currency_format = "$#,##0.00_);[Red]($#,##0.00)";

        /// <summary>
        /// Cursor of the kardex being built for WSpList: the next row, the first row of the titles
        /// of the current product, the first column of the units (Entradas) and of the amounts
        /// (Entradas) of the sheet, and the coordinates (first and last row) of its titles,
        /// opening rows, totals, characteristics and data that the styles are applied to.
        /// RowIteration is a field so the row builders can move it by reference.
        /// </summary>
        int RowIteration;
        int RowInitialTitles;
        int columnInUnits;
        int columnInImports;
        List<(int, int)> CoordinatesTitleEntityOrWareH = new List<(int, int)>();
        List<int> CoordinatesRowInitialInv = new List<int>();
        List<(int, int)> CoordinatesImportsTotEntityOrWareH = new List<(int, int)>();
        List<(int, int)> CoordinatesCharact = new List<(int, int)>();
        List<(int, int)> CoordinatesDataWareH = new List<(int, int)>();
        #endregion *****

        #region PROPERTIES *****

        /// <summary>
        /// Each option setter stores its value and notifies by its own name; none of them touches
        /// the other options of its group, so the one-of checks in CanExeReport depend on what the
        /// view sets.
        /// </summary>
        public bool IsChecked_PrintProduct_All
        {
            get { return _IsChecked_PrintProduct_All; }
            set { _IsChecked_PrintProduct_All = value; OnPropertyChanged(nameof(IsChecked_PrintProduct_All)); }
        }

        /// <summary>
        /// Getter and setter use the field spelled _IsCheked_..., which the private IsCheked_...
        /// property further down also reads.
        /// </summary>
        public bool IsChecked_PrintProduct_OnlyProductsWithMovement
        {
            get { return _IsCheked_PrintProduct_OnlyProductsWithMovement; }
            set { _IsCheked_PrintProduct_OnlyProductsWithMovement = value; OnPropertyChanged(nameof(IsChecked_PrintProduct_OnlyProductsWithMovement)); }
        }

        /// <summary>
        /// Default of the order group, set by the constructor and by ResetValuesRB; its value also
        /// reaches GenerateFormulasProduct through PresentationOrder_ByDate_ModelDoc_Capture_Value.
        /// </summary>
        public bool IsChecked_PresentationOrder_ByDate_ModelDoc_Capture
        {
            get { return _IsChecked_PresentationOrder_ByDate_ModelDoc_Capture; }
            set { _IsChecked_PresentationOrder_ByDate_ModelDoc_Capture = value; OnPropertyChanged(nameof(IsChecked_PresentationOrder_ByDate_ModelDoc_Capture)); }
        }

        public bool IsChecked_PresentationOrder_ByDate_Capture
        {
            get { return _IsChecked_PresentationOrder_ByDate_Capture; }
            set { _IsChecked_PresentationOrder_ByDate_Capture = value; OnPropertyChanged(nameof(IsChecked_PresentationOrder_ByDate_Capture)); }
        }

        public bool IsChecked_PresentationOrder_ByCapture
        {
            get { return _IsChecked_PresentationOrder_ByCapture; }
            set { _IsChecked_PresentationOrder_ByCapture = value; OnPropertyChanged(nameof(IsChecked_PresentationOrder_ByCapture)); }
        }

        /// <summary>
        /// Option "only products with movements" as the report pieces read it.
        /// </summary>
        bool IsCheked_PrintProduct_OnlyProductsWithMovement => _IsCheked_PrintProduct_OnlyProductsWithMovement;

        /// <summary>
        /// True when the movements come ordered by date, document model and capture, the order in
        /// which each movement row of the sheet carries the stock it leaves.
        /// </summary>
        bool PresentationOrder_ByDate_ModelDoc_Capture_Value => _IsChecked_PresentationOrder_ByDate_ModelDoc_Capture;

        /// <summary>
        /// Progress of the writing of the sheets: each product adds its share and the label says
        /// the step.
        /// </summary>
        public ProgressBarWithDescriptionLabelViewModel progresdialog { get; } = new ProgressBarWithDescriptionLabelViewModel();

        /// <summary>
        /// The report itself, as the pieces that add worksheets name it.
        /// </summary>
        KardexProductsViewModel dkr => this;
        KardexProductsViewModel din => this;

        /// <summary>
        /// Rows of the kardex of the scope chosen, each product's opening row followed by its
        /// movements: per product and warehouse for the warehouse kardex, per product otherwise.
        /// </summary>
        List<Kardex> ListKardex => (IsChecked_InventoryType_Store ? ListedMovementsToProducts : KardexProducts).SelectMany(x => new[] { x }.Concat(x.ListedMovementsToProducts)).ToList();

        /// <summary>
        /// Product and warehouse ranges as the sheet titles print them: an empty initial code reads
        /// "(Ninguno)" and an empty final code leaves out the "Al:" part.
        /// </summary>
        string ProductIni => string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectInitial?.Code) ? "(Ninguno)" : SearchAproxProductContext.SearchSelectInitial.Code;
        string ProductFin => string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectFinal?.Code) ? "" : "Al: " + SearchAproxProductContext.SearchSelectFinal.Code;
        string StoreIni => string.IsNullOrEmpty(SearchAproxStoreContext.SearchSelectInitial?.Code) ? "(Ninguno)" : SearchAproxStoreContext.SearchSelectInitial.Code;
        string StoreFin => string.IsNullOrEmpty(SearchAproxStoreContext.SearchSelectFinal?.Code) ? "" : "Al: " + SearchAproxStoreContext.SearchSelectFinal.Code;

        /// <summary>
        /// Warehouse search; its initial and final selections give the warehouse range that
        /// CanExeReport requires and that the warehouse kardex queries receive.
        /// </summary>
        private SearchAproximationViewModel _searchAproxStoreContext = new SearchAproximationViewModel(new StoreRepository(), null, RuntimeEnvironment.LevelUser);

        public SearchAproximationViewModel SearchAproxStoreContext
        {
            get { return _searchAproxStoreContext; }
            set { _searchAproxStoreContext = value; OnPropertyChanged(nameof(SearchAproxStoreContext)); }
        }

        /// <summary>
        /// Product search; its two codes bound the product range of each of the four queries and
        /// both must be non-empty for CanExeReport.
        /// </summary>
        private SearchAproximationViewModel _searchAproxProductContext = new SearchAproximationViewModel(new ProductRepository(), null, TypoProduc.AllProduc);

        public SearchAproximationViewModel SearchAproxProductContext
        {
            get { return _searchAproxProductContext; }
            set { _searchAproxProductContext = value; OnPropertyChanged(nameof(SearchAproxProductContext)); }
        }

        #endregion PROPERTIES *****

        #region INITIALIZE COMPONENTS *****

        /// <summary>
        /// Called from the constructor without being awaited, so SelectedViewModel keeps its
        /// previous value until the classification has loaded and the sorter is built from it.
        /// </summary>
        protected override async void LoadAsync()
        {
            // The sorter is created from ClassificationProduct, so the load has to finish before
            // the next line runs.
            await InitialicedClassificationProducto();
            SelectedViewModel = new ContentSorterViewModel(ClassificationProduct);
        }

        /// <summary>
        /// Puts the four option groups back to the constructor's defaults: global inventory, all
        /// products, print all, and order by date, document model and capture.
        /// </summary>
        public void ResetValuesRB()
        {
            IsChecked_InventoryType_Global = true;
            IsChecked_ProductState_All = true;
            IsChecked_PrintProduct_All = true;
            IsChecked_PresentationOrder_ByDate_ModelDoc_Capture = true;
        }

        /// <summary>
        /// Builds the view model without a window, commands or default options; only the other
        /// constructor wires ExeReportCommand and CancelCommand.
        /// </summary>
        public KardexProductsViewModel() { }
        /// <summary>
        /// Wires the report and cancel commands, selects the default options and starts loading the
        /// product classification.
        /// </summary>
        public KardexProductsViewModel(Window WinTeam)
        {
            this.WinTeam = WinTeam;

            // CanExeReport guards the report command, so it stays disabled while a report runs or
            // while an option group or a code range is incomplete.
            ExeReportCommand = new ViewModelCommand(ExecuteReportCommandAsync, CanExeReport);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);

            IsChecked_InventoryType_Global = true;
            IsChecked_ProductState_All = true;
            IsChecked_PrintProduct_All = true;
            IsChecked_PresentationOrder_ByDate_ModelDoc_Capture = true;

            // Starts idle, so CanExeReport can return true once the options and ranges are filled.
            ExecutingReport = false;

            // LoadAsync returns void, so the constructor ends before the classification is loaded.
            LoadAsync();
        }
        #endregion INITIALIZE COMPONENTS *****

        #region CONTROLLERS *****

        /// <summary>
        /// Enables the report only with access and Excel rights on the kardex, one inventory type,
        /// a valid choice in each remaining option group, all four range codes filled and no report
        /// running. The three-option groups use an exclusive or, true with one option checked (and
        /// also with all three); the print group uses inequality, true with exactly one of its two
        /// options.
        /// </summary>
        protected override bool CanExeReport(object param)
        {
            if (Authorization.A_KardexProducts?.Access == true)
            {
                if (Authorization.A_KardexProducts?.Excel == true)
                {
                    if (Authorization.A_KardexProducts?.Excel == true && IsChecked_InventoryType_Global != IsChecked_InventoryType_Store && (IsChecked_ProductState_ActiveProduct ^ IsChecked_ProductState_All ^ IsChecked_ProductState_InactiveProduct) && (IsChecked_PrintProduct_All != IsChecked_PrintProduct_OnlyProductsWithMovement) && (IsChecked_PresentationOrder_ByCapture ^ IsChecked_PresentationOrder_ByDate_Capture ^ IsChecked_PresentationOrder_ByDate_ModelDoc_Capture))
                    {
                        // A null context, selection or code makes its comparison false through the
                        // null-conditional chain, so each of the four codes must exist and be
                        // non-empty.
                        if (SearchAproxProductContext?.SearchSelectInitial?.Code?.Length > 0 && SearchAproxProductContext?.SearchSelectFinal?.Code?.Length > 0 && SearchAproxStoreContext?.SearchSelectInitial?.Code?.Length > 0 && SearchAproxStoreContext?.SearchSelectFinal?.Code?.Length > 0)
                            return !ExecutingReport;
                    }
                }
            }
            // Reached when any right, option or range is missing.
            return false;
        }

        /// <summary>
        /// Runs the whole report from the button: it freezes the options, validates the ranges,
        /// asks where to save, generates the workbook and opens it. On the early returns and at the
        /// end it puts the button, the cancel control and ExecutingReport back so the command can
        /// run again.
        /// </summary>
        protected override async void ExecuteReportCommandAsync(object obj)
        {
            // Set first so CanExeReport disables the command for the rest of the run.
            ExecutingReport = true;

            #region CONSIDERATIONS *****
            // Local copies of the options, taken before the first await, so the whole run uses the
            // choices made at the click even if the view changes them meanwhile; they hide the
            // properties of the same names.
            Boolean IsChecked_InventoryType_Global = this.IsChecked_InventoryType_Global;
            bool IsChecked_InventoryType_Store = this.IsChecked_InventoryType_Store;

            bool IsChecked_ProductState_All = this.IsChecked_ProductState_All;
            bool IsChecked_ProductState_ActiveProduct = this.IsChecked_ProductState_ActiveProduct;
            bool IsChecked_ProductState_InactiveProduct = this.IsChecked_ProductState_InactiveProduct;

            Boolean IsChecked_PresentationOrder_ByCapture = this.IsChecked_PresentationOrder_ByCapture;
            Boolean IsChecked_PresentationOrder_ByDate_Capture = this.IsChecked_PresentationOrder_ByDate_Capture;
            Boolean IsChecked_PresentationOrder_ByDate_ModelDoc_Capture = this.IsChecked_PresentationOrder_ByDate_ModelDoc_Capture;

            Boolean IsChecked_PrintProduct_All = this.IsChecked_PrintProduct_All;
            Boolean IsCheked_PrintProduct_OnlyProductsWithMovement = _IsCheked_PrintProduct_OnlyProductsWithMovement;
            #endregion CONSIDERATIONS *****

            // A new token per run; GenerateExcel and both writers check it between steps, and the
            // catch below reads it to tell a cancellation from a failure.
            CancelTokenGlobal = new CancellationTokenSource();
            // The command parameter is expected to be the clicked button; it is disabled for the
            // run and enabled again on the way out.
            Button btn = obj as Button;
            // The cancel control is shown for the run and collapsed again before each of the
            // returns below.
            IsCancelVisibility = Visibility.Visible;
            btn.IsEnabled = false;

            // Both searches are awaited before their codes are read for the range checks below and
            // for the queries.
            await SearchAproxProductContext.ValidateOrReplaceWithValidElement();
            await SearchAproxStoreContext.ValidateOrReplaceWithValidElement();

            // Stops before any file work when the dates or either code range fail IsValidRangeDate
            // or IsValidRangeCode; the last argument names the range being checked.
            if (!IsValidRangeDate(InitialDate, FinalDate) || !IsValidRangeCode(SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, "Productos") || !IsValidRangeCode(SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code, "Almacenes"))
            {
                btn.IsEnabled = true;
                IsCancelVisibility = Visibility.Collapsed;
                ExecutingReport = false;
                // Makes WPF re-evaluate CanExecute now, so the report button follows
                // ExecutingReport being false without waiting for further input.
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            // Default folder of the save dialog, created under the company route when it does not
            // exist.
            string rutaReportesInventario = Settings.Default.CompanyRoute + @"\Reportes Tablero";
            if (!Directory.Exists(rutaReportesInventario))
                Directory.CreateDirectory(rutaReportesInventario);

            // Part of the suggested file name chosen from the scope and the product state; it
            // stays empty when no option of a group is set.
            string TypeKardex = string.Empty;

            #region TYPE KARDEX *****

            if (IsChecked_InventoryType_Global)
            {
                if (IsChecked_ProductState_All)
                    TypeKardex = "Global_ProductosTodos";
                else if (IsChecked_ProductState_ActiveProduct)
                    TypeKardex = "Global_ProductosActivos";
                else if (IsChecked_ProductState_InactiveProduct)
                    TypeKardex = "Global_ProductosInactivos";
            }
            else if (IsChecked_InventoryType_Store)
            {
                if (IsChecked_ProductState_All)
                    TypeKardex = "Almacen_ProductosTodos";
                else if (IsChecked_ProductState_ActiveProduct)
                    TypeKardex = "Almacen_ProductosActivos";
                else if (IsChecked_ProductState_InactiveProduct)
                    TypeKardex = "Almacen_ProductosInactivos";
            }
            #endregion TYPE KARDEX *****

            #region SAVEDIALOG FILE *****
            //create and execute SaveDialog
            Microsoft.Win32.FileDialog dialogSave;

            // The suggested name joins the scope, the product state and both dates as
            // day-month-year, for example Kardex_Almacen_ProductosTodos_ followed by the initial
            // and final dates.
            dialogSave = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = rutaReportesInventario,
                DefaultExt = ".xlsx",
                Filter = "Libros de Excel (.xlsx)|*.xlsx",
                FileName = $"Kardex_{TypeKardex}_{InitialDate:dd-MM-yyyy}_{FinalDate:dd-MM-yyyy}"
            };

            #endregion SAVEDIALOG FILE *****

            // Validate if Execute and select Save dialog
            if (dialogSave.ShowDialog().Value)
            {
                #region VALIDATE EXISTE FILE *****
                // An existing file is replaced: if ArchivoAbierto reports it open the run stops
                // with a warning, otherwise the file is deleted before the new workbook is saved
                // under its name.
                if (File.Exists(dialogSave.FileName))
                {
                    if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                    {

                        // Message and cleanup mirror the invalid range case; the open file is left
                        // untouched.
                        MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                        btn.IsEnabled = true;
                        IsCancelVisibility = Visibility.Collapsed;
                        ExecutingReport = false;
                        CommandManager.InvalidateRequerySuggested();
                        return;
                    }
                    else
                        File.Delete(dialogSave.FileName);
                }

                #endregion VALIDATE EXISTE FILE

                // Errors from loading, from Excel or from opening the file land in the catch; the
                // finally releases the COM objects whether or not the run succeeded.
                try
                {
                    // The frozen local options are passed, not the properties.
                    Task taskGenerateExcel = GenerateExcel(dialogSave.FileName, IsChecked_InventoryType_Global, IsChecked_InventoryType_Store, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, IsChecked_PrintProduct_All, IsCheked_PrintProduct_OnlyProductsWithMovement);
                    await taskGenerateExcel;

                    // Hands the saved file to Process.Start so the finished workbook is opened for
                    // the user.
                    Process.Start(dialogSave.FileName);
                }
                catch (Exception ex)
                {
                    // The raw message is shown first; the log entry, the second message and
                    // quitting Excel follow only when the run was not cancelled.
                    MessageBox.Show(ex.Message);

                    // When the token was cancelled, only the first message is shown, nothing is
                    // logged and Excel is not quit here.
                    if (!CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        // The log entry names this method and carries the exception message.
                        Configuracion.GuardarError("TrowIn: KardexProductViewModel.ExecuteReportCommand" + "\t" + "ErrorMessage:" + ex.Message);
                        MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo", "Error en generación de excel");
                        // Quits the hidden Excel instance after a failure; app may still be null
                        // when the failure came before Excel was created.
                        app?.Quit();
                    }
                }
                finally
                {
                    // Releases the COM references to the workbook and the application and clears
                    // both fields, so the next run creates its own instance.
                    if (wb != null)
                        Marshal.ReleaseComObject(wb);
                    wb = null;

                    if (app != null)
                        Marshal.ReleaseComObject(app);
                    app = null;
                }
            }

            // Reached after the dialog was dismissed or the report ended, with or without error:
            // clears the progress, the wait cursor and the cancel control and lets the command run
            // again.
            btn.IsEnabled = true;
            DescriptionLabelProgress = "";
            Mouse.OverrideCursor = null;
            IsCancelVisibility = Visibility.Collapsed;
            VisibilityProgress = Visibility.Collapsed;
            ExecutingReport = false;
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion CONTROLLERS *****

        /// <summary>
        /// Loads the kardex data for the chosen scope and product state, opens the template, writes
        /// the product blocks, formats the columns and saves the workbook to path. It returns
        /// without saving whenever the cancellation token is set at one of its checks.
        /// </summary>
        async Task GenerateExcel(string path, bool IsChecked_InventoryType_Global, bool IsChecked_InventoryType_Store, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, Boolean IsChecked_PresentationOrder_ByCapture, Boolean IsChecked_PresentationOrder_ByDate_Capture, Boolean IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, Boolean IsChecked_PrintProduct_All, Boolean IsCheked_PrintProduct_OnlyProductsWithMovement)
        {
            #region EXECCUTE METHODS SPECIFIC KARDEX MOVEMENT *****

            #region STAET DATA REQUIRED *****

            // Last row of the column B block whose formats are copied down in the format step;
            // after the load it is the number of loaded products plus 3. For example, 10 products
            // give 13, so rows 3 to 13 of column B are the source.
            int RowInicialAuxiliarFormulas = 0;

            // Times only the data load; it is stopped and logged once the queries end.
            StopwatchAux.Start();

            // Global scope: the queries take only the product range, not the warehouse range.
            if (IsChecked_InventoryType_Global)
            {
                if (IsChecked_ProductState_All)
                {
                    // The per-product kardex and the movements are queried concurrently and
                    // awaited together; the product state picks the TypeProduc of the per-product
                    // query, while the movements query receives the three state flags.
                    await Task.WhenAll(KardexProductRepository.GetReportInventory_perProduct(KardexProducts, TypeProduc.AllProduc, -20, TypeScopeProductCKit.Any, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, IsCheked_PrintProduct_OnlyProductsWithMovement, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code), KardexProductRepository.GetReportInventory_MovementsToProductsGlobal(ListedMovementsToProductsGlobal, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code));
                    // Counts the products loaded, not those printed; the format step pairs it with
                    // KardexProducts.Count.
                    RowInicialAuxiliarFormulas = KardexProducts.Count + 3;
                }
                else if (IsChecked_ProductState_ActiveProduct)
                {
                    await Task.WhenAll(KardexProductRepository.GetReportInventory_perProduct(KardexProducts, TypeProduc.Activo, -20, TypeScopeProductCKit.Any, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, IsCheked_PrintProduct_OnlyProductsWithMovement, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code), KardexProductRepository.GetReportInventory_MovementsToProductsGlobal(ListedMovementsToProductsGlobal, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code));
                    RowInicialAuxiliarFormulas = KardexProducts.Count + 3;
                }
                else if (IsChecked_ProductState_InactiveProduct)
                {
                    await Task.WhenAll(KardexProductRepository.GetReportInventory_perProduct(KardexProducts, TypeProduc.Desactivo, -20, TypeScopeProductCKit.Any, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, IsCheked_PrintProduct_OnlyProductsWithMovement, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code), KardexProductRepository.GetReportInventory_MovementsToProductsGlobal(ListedMovementsToProductsGlobal, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code));
                    RowInicialAuxiliarFormulas = KardexProducts.Count + 3;
                }
            }
            else if (IsChecked_InventoryType_Store)
            {
                if (IsChecked_ProductState_All)
                {
                    // The warehouse queries also receive the warehouse code range, and their
                    // movements go to ListedMovementsToProducts, which the warehouse writer reads.
                    await Task.WhenAll(KardexProductRepository.GetReportInventoryStore_perProduct(KardexProducts, TypeProduc.AllProduc, -20, TypeScopeProductCKit.Any, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, IsCheked_PrintProduct_OnlyProductsWithMovement, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code), KardexProductRepository.GetReportInventoryStore_MovementsToProducts(ListedMovementsToProducts, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code));
                    RowInicialAuxiliarFormulas = KardexProducts.Count + 3;
                }
                else if (IsChecked_ProductState_ActiveProduct)
                {
                    await Task.WhenAll(KardexProductRepository.GetReportInventoryStore_perProduct(KardexProducts, TypeProduc.Activo, -20, TypeScopeProductCKit.Any, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, IsCheked_PrintProduct_OnlyProductsWithMovement, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code), KardexProductRepository.GetReportInventoryStore_MovementsToProducts(ListedMovementsToProducts, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code));
                    RowInicialAuxiliarFormulas = KardexProducts.Count + 3;
                }
                else if (IsChecked_ProductState_InactiveProduct)
                {
                    await Task.WhenAll(KardexProductRepository.GetReportInventoryStore_perProduct(KardexProducts, TypeProduc.Desactivo, -20, TypeScopeProductCKit.Any, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, IsCheked_PrintProduct_OnlyProductsWithMovement, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code), KardexProductRepository.GetReportInventoryStore_MovementsToProducts(ListedMovementsToProducts, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsChecked_PresentationOrder_ByCapture, IsChecked_PresentationOrder_ByDate_Capture, IsChecked_PresentationOrder_ByDate_ModelDoc_Capture, InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code));
                    RowInicialAuxiliarFormulas = KardexProducts.Count + 3;
                }
            }

            // The check comes before Excel is started, so a cancellation during the load creates
            // no workbook.
            DescriptionLabelProgress = $"Cargando datos de origen";
            if (CancelTokenGlobal.IsCancellationRequested) return;

            StopwatchAux.Stop();
            // Saves the measured load time under the log keys given here.
            await LogActivitiesTimeRepository.SaveLogActivitiesTime(nameof(ClassTYpeLogProcess.ProcessLoadingDataToAccount.reportActivityOfSellerVsClient), nameof(ClassTYpeLogProcess.ProcessLoadingDataToAccount.reportActivityOfSellerVsClient), StopwatchAux.Elapsed);

            #endregion STAET DATA REQUIRED *****
            // Excel instance with alerts off, so no prompt waits for an answer, and screen
            // updating off while rows and formats are written.
            app = new Excel.Application()
            {
                DisplayAlerts = false,
                ScreenUpdating = false,
            };

            // The template sits in Excel\Kardex beside the running assembly; the report is built
            // in it and saved under the user's path at the end.
            wb = app.Workbooks.Open(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Excel\Kardex\Plantilla KardexProductos.xlsx");

            // The global and the warehouse kardex are written on the template sheet
            // Kardex_Articulos, whose rows start empty for this workbook.
            ws = ws2 = (Excel.Worksheet)wb.Worksheets["Kardex_Articulos"];
            RowsWrittenBySheet.Clear();

            // Last data row for the format step, read from the used range once the writers finish;
            // it hides the RowIteration field.
            int RowIteration = 0;

            // The product state picks which writers run; with active or inactive products only the
            // writer of the chosen scope runs.
            if (IsChecked_ProductState_All)
            {
                // With all products, the global and then the warehouse kardex are written, one
                // after the other, as both build their rows in ListOfArraysRowsC_Or_L.
                await GenerateReportGlobalAsync(KardexProducts, RowInicialAuxiliarFormulas, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsCheked_PrintProduct_OnlyProductsWithMovement);
                // Runs after the global writer, so its blocks go below the global ones on the same
                // sheet, where RowsWrittenBySheet points.
                await GenerateReportStoreAsync(ListedMovementsToProducts, RowInicialAuxiliarFormulas, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsCheked_PrintProduct_OnlyProductsWithMovement);

                // ws and ws2 hold the same sheet here, so both branches read the same used range
                // and keep one less than its row count.
                if (IsChecked_InventoryType_Global)
                    RowIteration = ws.UsedRange.Rows.Count - 1;
                else if (IsChecked_InventoryType_Store)
                    RowIteration = ws2.UsedRange.Rows.Count - 1;
            }
            else if (IsChecked_ProductState_ActiveProduct)
            {
                // The label names the scope and the state while the movements are turned into
                // rows.
                DescriptionLabelProgress = $"Generando {(IsChecked_InventoryType_Global ? "Reporte Almacén Global" : "Almacén Local")}, {(IsChecked_ProductState_All ? "Productos Todos" : IsChecked_ProductState_ActiveProduct ? "Productos Activos" : "Productos Inactivos")} | Los productos se estan recuperando con el historico de movimientos";

                // WhenAll over a single task just waits for that writer.
                if (IsChecked_InventoryType_Global)
                    await Task.WhenAll(GenerateReportGlobalAsync(KardexProducts, RowInicialAuxiliarFormulas, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsCheked_PrintProduct_OnlyProductsWithMovement));
                else if (IsChecked_InventoryType_Store)
                    await Task.WhenAll(GenerateReportStoreAsync(ListedMovementsToProducts, RowInicialAuxiliarFormulas, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsCheked_PrintProduct_OnlyProductsWithMovement));

                if (IsChecked_InventoryType_Global)
                    RowIteration = ws.UsedRange.Rows.Count - 1;
                else if (IsChecked_InventoryType_Store)
                    RowIteration = ws2.UsedRange.Rows.Count - 1;

            }
            else if (IsChecked_ProductState_InactiveProduct)
            {
                DescriptionLabelProgress = $"Generando {(IsChecked_InventoryType_Global ? "Reporte Almacén Global" : "Almacén Local")}, {(IsChecked_ProductState_All ? "Productos Todos" : IsChecked_ProductState_ActiveProduct ? "Productos Activos" : "Productos Inactivos")} | Los productos se estan recuperando con el historico de movimientos";

                if (IsChecked_InventoryType_Global)
                    await Task.WhenAll(GenerateReportGlobalAsync(KardexProducts, RowInicialAuxiliarFormulas, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsCheked_PrintProduct_OnlyProductsWithMovement));
                else if (IsChecked_InventoryType_Store)
                    await Task.WhenAll(GenerateReportStoreAsync(ListedMovementsToProducts, RowInicialAuxiliarFormulas, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsCheked_PrintProduct_OnlyProductsWithMovement));

                if (IsChecked_InventoryType_Global)
                    RowIteration = ws.UsedRange.Rows.Count - 1;
                else if (IsChecked_InventoryType_Store)
                    RowIteration = ws2.UsedRange.Rows.Count - 1;
            }

            // A writer returns as soon as it sees the token, so this stops before a partial sheet
            // is formatted.
            if (CancelTokenGlobal.IsCancellationRequested) return;

            #endregion EXECCUTE METHODS SPECIFIC KARDEX MOVEMENT *****

            // Resets the bar for the closing steps.
            await HelpersReports.UpdateProgressBarAsync(0, progresdialog, "Finalizando Reporte");

            #region TREATMENT FORMAT COLUMNS *****
            DescriptionLabelProgress = "Dando tratamiento a Columnas y Filas";//nombre que aparece en la barra de progreso

            await HelpersReports.UpdateProgressBarAsync(10, progresdialog, "Finalizando reporte de Excel");

            if (CancelTokenGlobal.IsCancellationRequested) return;

            // Sources of the column B formats copied down in the branches below.
            Excel.Range range_Global;
            Excel.Range range_Store;

            // Formats the written rows on the scope's sheet, from row 5 for the global kardex and
            // row 6 for the warehouse one, down to one or two rows past the last data row.
            if (IsChecked_ProductState_All)
            {
                if (IsChecked_InventoryType_Global)
                {
                    // Excel's status bar shows the step while the view's label follows it.
                    app.StatusBar = "PREPARANDO FOMATOS...";

                    // Only when more than one product is printed (under the movements-only option,
                    // counting only products with movements) are the column B formats from
                    // RowInicialAuxiliarFormulas less the product count down to
                    // RowInicialAuxiliarFormulas copied further down.
                    if ((!IsCheked_PrintProduct_OnlyProductsWithMovement && KardexProducts.Count() > 1) || (IsCheked_PrintProduct_OnlyProductsWithMovement && KardexProducts.Count(item => item.ListedMovementsToProducts.Any()) > 1))
                    {
                        // With 10 products, RowInicialAuxiliarFormulas is 13, the source is B3:B13
                        // and the paste starts at B14, reaching the row below the last data row.
                        range_Global = ws.Range[ws.Cells[RowInicialAuxiliarFormulas - KardexProducts.Count, 2], ws.Cells[RowInicialAuxiliarFormulas, 2]];
                        // The copy goes through the clipboard and the paste keeps only the
                        // formats.
                        range_Global.Copy();
                        ws.Range[ws.Cells[RowInicialAuxiliarFormulas + 1, 2], ws.Cells[RowIteration + 1, 2]].PasteSpecial(Excel.XlPasteType.xlPasteFormats);
                    }

                    DescriptionLabelProgress = "Asignando formatos 4/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "AUTOFIT DE COLUMNAS 1/6";

                    DescriptionLabelProgress = "Asignando formatos 5/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 7 - 3/6";

                    // Turns on the AutoFilter of the table that holds F4, on its first field.
                    ws.Range["F4"].AutoFilter(1);//Active Filter

                    // Columns G, I, K and X get two decimals and the column after each, H, J, L
                    // and Y, a currency format, from row 5 to one past the last data row.
                    ws.Range[ws.Cells[5, 7], ws.Cells[RowIteration + 1, 7]].NumberFormat = "#,##0.00";
                    // Column H takes Currency_format when the installed UI culture has two
                    // currency decimals and the peso format otherwise; J, L and Y take the peso
                    // format in this branch.
                    ws.Range[ws.Cells[5, 8], ws.Cells[RowIteration + 1, 8]].NumberFormat = CultureInfo.InstalledUICulture.NumberFormat.CurrencyDecimalDigits == 2 ? Currency_format : UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 6/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 9 - 4/6";

                    ws.Range[ws.Cells[5, 9], ws.Cells[RowIteration + 1, 9]].NumberFormat = "#,##0.00";
                    ws.Range[ws.Cells[5, 10], ws.Cells[RowIteration + 1, 10]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 7/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 11 - 5/6";

                    ws.Range[ws.Cells[5, 11], ws.Cells[RowIteration + 1, 11]].NumberFormat = "#,##0.00";
                    ws.Range[ws.Cells[5, 12], ws.Cells[RowIteration + 1, 12]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 8/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 24 - 6/6";

                    ws.Range[ws.Cells[5, 24], ws.Cells[RowIteration + 1, 24]].NumberFormat = "#,##0.00";
                    ws.Range[ws.Cells[5, 25], ws.Cells[RowIteration + 1, 25]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;
                }
                else if (IsChecked_InventoryType_Store)
                {
                    app.StatusBar = "PREPARANDO FOMATOS...";

                    if ((!IsCheked_PrintProduct_OnlyProductsWithMovement && KardexProducts.Count() > 1) || (IsCheked_PrintProduct_OnlyProductsWithMovement && KardexProducts.Count(item => item.ListedMovementsToProducts.Any()) > 1))
                    {
                        range_Store = ws2.Range[ws2.Cells[RowInicialAuxiliarFormulas - KardexProducts.Count, 2], ws2.Cells[RowInicialAuxiliarFormulas, 2]];
                        range_Store.Copy();
                        ws2.Range[ws2.Cells[RowInicialAuxiliarFormulas + 1, 2], ws2.Cells[RowIteration + 1, 2]].PasteSpecial(Excel.XlPasteType.xlPasteFormats);
                    }

                    // The filter goes through ws, which in this method is the same sheet as ws2.
                    ws.Range["F4"].AutoFilter(1);//Active Filter

                    DescriptionLabelProgress = "Asignando formatos 4/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "AUTOFIT DE COLUMNAS 1/6";

                    DescriptionLabelProgress = "Asignando formatos 5/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 7 - 3/6";

                    // Warehouse rows are formatted from row 6 to two past the last data row, and
                    // column H takes the peso format without the culture check.
                    ws2.Range[ws2.Cells[6, 7], ws2.Cells[RowIteration + 2, 7]].NumberFormat = "#,##0.00";
                    ws2.Range[ws2.Cells[6, 8], ws2.Cells[RowIteration + 2, 8]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 6/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 9 - 4/6";

                    ws2.Range[ws2.Cells[6, 9], ws2.Cells[RowIteration + 2, 9]].NumberFormat = "#,##0.00";
                    ws2.Range[ws2.Cells[6, 10], ws2.Cells[RowIteration + 2, 10]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 7/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 11 - 5/6";

                    ws2.Range[ws2.Cells[6, 11], ws2.Cells[RowIteration + 2, 11]].NumberFormat = "#,##0.00";
                    ws2.Range[ws2.Cells[6, 12], ws2.Cells[RowIteration + 2, 12]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 8/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 24 - 6/6";

                    ws2.Range[ws2.Cells[6, 24], ws2.Cells[RowIteration + 2, 24]].NumberFormat = "#,##0.00";
                    ws2.Range[ws2.Cells[6, 25], ws2.Cells[RowIteration + 2, 25]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;
                }
            }
            else if (IsChecked_ProductState_ActiveProduct || IsChecked_ProductState_InactiveProduct)
            {
                // Active or inactive products get the same formatting as all products for the
                // chosen scope, including the culture check on column H of the global sheet.
                if (IsChecked_InventoryType_Global)
                {
                    app.StatusBar = "PREPARANDO FOMATOS...";

                    if ((!IsCheked_PrintProduct_OnlyProductsWithMovement && KardexProducts.Count() > 1) || (IsCheked_PrintProduct_OnlyProductsWithMovement && KardexProducts.Count(item => item.ListedMovementsToProducts.Any()) > 1))
                    {
                        range_Store = ws.Range[ws.Cells[RowInicialAuxiliarFormulas - KardexProducts.Count, 2], ws.Cells[RowInicialAuxiliarFormulas, 2]];
                        range_Store.Copy();
                        ws.Range[ws.Cells[RowInicialAuxiliarFormulas + 1, 2], ws.Cells[RowIteration + 1, 2]].PasteSpecial(Excel.XlPasteType.xlPasteFormats);
                    }

                    ws.Range["F4"].AutoFilter(1);//Active Filter

                    DescriptionLabelProgress = "Asignando formatos 4/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "AUTOFIT DE COLUMNAS 1/6";

                    DescriptionLabelProgress = "Asignando formatos 5/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 7 - 3/6";

                    ws.Range[ws.Cells[5, 7], ws.Cells[RowIteration + 1, 7]].NumberFormat = "#,##0.00";
                    ws.Range[ws.Cells[5, 8], ws.Cells[RowIteration + 1, 8]].NumberFormat = CultureInfo.InstalledUICulture.NumberFormat.CurrencyDecimalDigits == 2 ? Currency_format : UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 6/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 9 - 4/6";

                    ws.Range[ws.Cells[5, 9], ws.Cells[RowIteration + 1, 9]].NumberFormat = "#,##0.00";
                    ws.Range[ws.Cells[5, 10], ws.Cells[RowIteration + 1, 10]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 7/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 11 - 5/6";

                    ws.Range[ws.Cells[5, 11], ws.Cells[RowIteration + 1, 11]].NumberFormat = "#,##0.00";
                    ws.Range[ws.Cells[5, 12], ws.Cells[RowIteration + 1, 12]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 8/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 24 - 6/6";

                    ws.Range[ws.Cells[5, 24], ws.Cells[RowIteration + 1, 24]].NumberFormat = "#,##0.00";
                    ws.Range[ws.Cells[5, 25], ws.Cells[RowIteration + 1, 25]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;
                }
                else if (IsChecked_InventoryType_Store)
                {
                    app.StatusBar = "PREPARANDO FOMATOS...";

                    if ((!IsCheked_PrintProduct_OnlyProductsWithMovement && KardexProducts.Count() > 1) || (IsCheked_PrintProduct_OnlyProductsWithMovement && KardexProducts.Count(item => item.ListedMovementsToProducts.Any()) > 1))
                    {
                        range_Store = ws2.Range[ws2.Cells[RowInicialAuxiliarFormulas - KardexProducts.Count, 2], ws2.Cells[RowInicialAuxiliarFormulas, 2]];
                        range_Store.Copy();
                        ws2.Range[ws2.Cells[RowInicialAuxiliarFormulas + 1, 2], ws2.Cells[RowIteration + 1, 2]].PasteSpecial(Excel.XlPasteType.xlPasteFormats);
                    }

                    ws.Range["F4"].AutoFilter(1);//Active Filter

                    DescriptionLabelProgress = "Asignando formatos 4/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "AUTOFIT DE COLUMNAS 1/6";

                    DescriptionLabelProgress = "Asignando formatos 5/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 7 - 3/6";

                    ws2.Range[ws2.Cells[6, 7], ws2.Cells[RowIteration + 2, 7]].NumberFormat = "#,##0.00";
                    ws2.Range[ws2.Cells[6, 8], ws2.Cells[RowIteration + 2, 8]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 6/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 9 - 4/6";

                    ws2.Range[ws2.Cells[6, 9], ws2.Cells[RowIteration + 2, 9]].NumberFormat = "#,##0.00";
                    ws2.Range[ws2.Cells[6, 10], ws2.Cells[RowIteration + 2, 10]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 7/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 11 - 5/6";

                    ws2.Range[ws2.Cells[6, 11], ws2.Cells[RowIteration + 2, 11]].NumberFormat = "#,##0.00";
                    ws2.Range[ws2.Cells[6, 12], ws2.Cells[RowIteration + 2, 12]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;

                    DescriptionLabelProgress = "Asignando formatos 8/12";//nombre que aparece en la barra de progreso
                    app.StatusBar = "ASIGNADO NUMBERFORMAT COLUMNA 24 - 6/6";

                    ws2.Range[ws2.Cells[6, 24], ws2.Cells[RowIteration + 2, 24]].NumberFormat = "#,##0.00";
                    ws2.Range[ws2.Cells[6, 25], ws2.Cells[RowIteration + 2, 25]].NumberFormat = UI.AccountCashRegisterOperation.AccountCashRegisterOperationViewModel.Currency_formatMXN;
                }
            }
            #endregion TREATMENT FORMAT COLUMNS *****

            // The label shows the target path while the workbook is saved.
            DescriptionLabelProgress = $"Saving progress of {path}";
            await HelpersReports.UpdateProgressBarAsync(0, progresdialog, "Guardando Archivo Excel");

            // Last check before the file is written, so a cancelled run writes nothing to path.
            if (CancelTokenGlobal.IsCancellationRequested) return;

            // Saving through the sheet writes the workbook file, with all its sheets, to path.
            ws.SaveAs($"{path}");

            if (CancelTokenGlobal.IsCancellationRequested) return;
        }

        /// <summary>
        /// Writes the warehouse kardex to ws2, one block per entry of ListKardex: opening row,
        /// movement and characteristics rows, total row and blank separator, each block sent with
        /// WriteDataRange before the next product starts. The ListKardex parameter hides the
        /// property of the same name.
        /// </summary>
        async Task GenerateReportStoreAsync(List<Kardex> ListKardex, int RowInitialValues, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, bool IsCheked_PrintProduct_OnlyProductsWithMovement)
        {
            // Makes the bar visible and drawn before the first product.
            await WaitForProgressVisibility();

            string DescriptionData = "Generando Reporte Almacén Local";

            // Each step of the bar is one product's share, 100 divided by the number of entries.
            await HelpersReports.UpdateProgressBarAsync(100.0 / ListKardex.Count, progresdialog, $"Generando {DescriptionData}");
            DescriptionLabelProgress = $"Generando Reporte {(IsChecked_ProductState_All ? "Reporte Almacén Local, Productos Todos" : IsChecked_ProductState_ActiveProduct ? "Reporte Almacén Local, Productos Activos" : "Reporte Almacén Local, Productos Inactivos")}"; //nombre que aparece en la barra de progreso

            await WaitForProgressVisibility();

            // Rows start below those already on the sheet, where WriteDataRange puts them.
            int RowIteration = RowsWrittenBySheet.TryGetValue("Kardex_Articulos", out int written) ? 6 + written : 6;

            // The loop keeps RowIteration equal to 6 plus the rows written so far: each row added
            // to ListOfArraysRowsC_Or_L moves it by one, so the formulas point at the rows
            // WriteDataRange gives those rows.
            foreach (var item in ListKardex)
            {
                // Each product's work runs inside a TimeMeasurements scope tagged with its product
                // key, closed when the block ends.
                using (TimeMeasurements.From(typeof(KardexProductsViewModel), nameof(RowIteration), $"Code > {item.CProdStrProducKey}"))
                {
                    // Under the movements-only option a product is skipped before any row is
                    // built; the check looks at the movements as loaded, before GetInitialDate
                    // moves those dated before InitialDate into the opening.
                    if (item.ListedMovementsToProducts.Count == 0 && IsCheked_PrintProduct_OnlyProductsWithMovement) continue;

                    // Runs on a pool thread and must finish before the opening row reads
                    // StockInitial and InitialCost.
                    await Task.Run(() => GetInitialDate(item));

                    DescriptionLabelProgress = $"Reporte {(IsChecked_ProductState_All ? "Reporte Almacén Local, Productos Todos" : IsChecked_ProductState_ActiveProduct ? "Reporte Almacén Local, Productos Activos" : "Reporte Almacén Local, Productos Inactivos")}"; //nombre que aparece en la barra de progreso

                    if (RowIteration == 6)
                    {
                        //se pasan datos de inventario inicial al arreglo de columnas
                        ListOfArraysRowsC_Or_L.Add(new object[] { "SALDO INICIAL", "", "", "", "", "", item.StockInitial, item.InitialCost });
                        RowIteration++;
                    }
                    else if (RowIteration == 7)
                    {
                        //se pasan datos de inventario inicial al arreglo de columnas
                        ListOfArraysRowsC_Or_L.Add(new object[] { "SALDO INICIAL", "", "", "", "", item.StockInitial, item.InitialCost });
                        RowIteration++;
                    }
                    else
                    {
                        //se pasan datos de inventario inicial al arreglo de columnas
                        ListOfArraysRowsC_Or_L.Add(new object[] { "SALDO INICIAL", "", "", "", "", item.StockInitial, item.InitialCost });
                        RowIteration++;
                    }

                    // The opening row is the balance the first movement refers to.
                    int balanceRow = RowIteration - 1;
                    // Each movement becomes a row, plus a characteristics row when it has
                    // characteristics; balanceRow walks from the opening row through each movement
                    // row so the running formulas chain.
                    foreach (var itemKardex in item.ListedMovementsToProducts)
                    {
                        // Excel's status bar shows the product, the concept and the current row
                        // against the rows used on the sheet.
                        app.StatusBar = $"***  PRODUCTO: {item.CProdStrProducKey} |  MOVIMIENTO: {itemKardex.NameConcept} - {RowIteration} de {ws2.UsedRange.Rows.Count}  ***";

                        // Builds the rows on a pool thread; balanceRow and RowIteration are
                        // captured by the lambda, so the refs update the loop's own variables.
                        await Task.Run(() => AddMovementRows(itemKardex, false, ref balanceRow, ref RowIteration));
                    }

                    // Checked after the movements and before this product touches the sheet, so a
                    // cancelled product writes nothing.
                    if (CancelTokenGlobal.IsCancellationRequested) return;

                    // Here RowIteration is the row after the last movement or characteristics row,
                    // the row the total takes next.
                    await GenerateFormulasProduct(RowIteration, ws2, RowInitialValues, PresentationOrder_ByDate_ModelDoc_Capture_Value);

                    // Copies the column B format of the total row's position to the row below,
                    // where the separator goes.
                    Excel.Range range_Store = ws2.Range[ws2.Cells[RowIteration, 2], ws2.Cells[RowIteration, 2]];
                    range_Store.Copy();
                    ws2.Range[ws2.Cells[RowIteration + 1, 2], ws2.Cells[RowIteration + 1, 2]].PasteSpecial(Excel.XlPasteType.xlPasteFormats);

                    if (CancelTokenGlobal.IsCancellationRequested) return;

                    // Appends the total row; it must follow GenerateFormulasProduct and precede
                    // the separator, because both compute the opening row from the list length and
                    // RowIteration.
                    await GenerateFormulasFinalProduct(RowIteration, ws2, RowInitialValues);

                    if (CancelTokenGlobal.IsCancellationRequested) return;

                    // Counts the total row; the separator added next moves RowIteration past
                    // itself too.
                    RowIteration++;
                    // Blank separator of 26 cells, columns B to AA; as the widest row it sets the
                    // width of the block WriteDataRange writes.
                    ListOfArraysRowsC_Or_L.Add(new object[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" }); RowIteration++;

                    // Each product starts with an empty BadProducts.
                    BadProducts = new ConcurrentBag<Kardex>();

                    // Adds one product's share to the bar before its rows are written.
                    await HelpersReports.UpdateProgressBarAsync(100.0 / ListKardex.Count, progresdialog, $"Escribiendo productos en formatos de Excel");
                    // Writes the block below everything already on Kardex_Articulos, starting at
                    // B6 for the first block of this workbook; the list is cleared next so the
                    // following product starts from its opening row.
                    await WriteDataRange("Kardex_Articulos", ListOfArraysRowsC_Or_L, $"B{6}");

                    ListOfArraysRowsC_Or_L.Clear();
                }
            }

            // Resets the bar once all products are written.
            await HelpersReports.UpdateProgressBarAsync(0, progresdialog, "Finalizando reporte de Excel");
        }

        /// <summary>
        /// Writes the global kardex to ws in the same block layout as the warehouse writer, and
        /// also saves the workbook over the template path after every 2000 products built.
        /// </summary>
        async Task GenerateReportGlobalAsync(List<Kardex> ListKardex, int RowInitialValues, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, bool IsCheked_PrintProduct_OnlyProductsWithMovement)
        {
            await WaitForProgressVisibility();

            string DescriptionData = "Generando Reporte Almacén Global";

            await HelpersReports.UpdateProgressBarAsync(100.0 / ListKardex.Count, progresdialog, $"Generando {DescriptionData}");
            DescriptionLabelProgress = $"Generando Reporte {(IsChecked_ProductState_All ? "Reporte Almacén Global, Productos Todos" : IsChecked_ProductState_ActiveProduct ? "Reporte Almacén Global, Productos Activos" : "Reporte Almacén Global, Productos Inactivos")}"; //nombre que aparece en la barra de progreso

            await WaitForProgressVisibility();

            // Rows start below those already on the sheet, where WriteDataRange puts them.
            int RowIteration = RowsWrittenBySheet.TryGetValue("Kardex_Articulos", out int written) ? 6 + written : 6;
            // Products built since the last interim save.
            int i = 0;

            foreach (var item in ListKardex)
            {
                using (TimeMeasurements.From(typeof(KardexProductsViewModel), nameof(RowIteration), $"Code > {item.CProdStrProducKey}"))
                {
                    // Same skip rule as the warehouse writer, also checked before GetInitialDate.
                    if (item.ListedMovementsToProducts.Count == 0 && IsCheked_PrintProduct_OnlyProductsWithMovement) continue;

                    await Task.Run(() => GetInitialDate(item));

                    // Rows 6 and 7 give an opening row of 8 cells, stock in H and cost in I; later
                    // rows give 7 cells. Only the first product lands on row 6, as each block adds
                    // at least three rows.
                    if (RowIteration == 6)
                    {
                        //se pasan datos de inventario inicial al arreglo de columnas
                        ListOfArraysRowsC_Or_L.Add(new object[] { "SALDO INICIAL", "", "", "", "", "", item.StockInitial, item.InitialCost });
                        RowIteration++;
                    }
                    else if (RowIteration == 7)
                    {
                        //se pasan datos de inventario inicial al arreglo de columnas
                        ListOfArraysRowsC_Or_L.Add(new object[] { "SALDO INICIAL", "", "", "", "", "", item.StockInitial, item.InitialCost });
                        RowIteration++;
                    }
                    else
                    {
                        //se pasan datos de inventario inicial al arreglo de columnas
                        ListOfArraysRowsC_Or_L.Add(new object[] { "SALDO INICIAL", "", "", "", "", item.StockInitial, item.InitialCost });
                        RowIteration++;
                    }

                    // The opening row is the balance the first movement refers to.
                    int balanceRow = RowIteration - 1;
                    foreach (var itemKardex in item.ListedMovementsToProducts)
                    {
                        app.StatusBar = $"***  PRODUCTO: {item.CProdStrProducKey} |  MOVIMIENTO: {itemKardex.NameConcept} - {RowIteration} de {ws.UsedRange.Rows.Count}  ***";

                        // Same builder as the warehouse writer with global set, which picks the
                        // global characteristics row.
                        await Task.Run(() => AddMovementRows(itemKardex, true, ref balanceRow, ref RowIteration));
                    }

                    if (CancelTokenGlobal.IsCancellationRequested) return;

                    await GenerateFormulasProduct(RowIteration, ws, RowInitialValues, PresentationOrder_ByDate_ModelDoc_Capture_Value);

                    Excel.Range range_Global = ws.Range[ws.Cells[RowIteration, 2], ws.Cells[RowIteration, 2]];
                    range_Global.Copy();
                    ws.Range[ws.Cells[RowIteration + 1, 2], ws.Cells[RowIteration + 1, 2]].PasteSpecial(Excel.XlPasteType.xlPasteFormats);

                    if (CancelTokenGlobal.IsCancellationRequested) return;

                    await GenerateFormulasFinalProduct(RowIteration, ws, RowInitialValues);

                    i += 1;
                    // After 2000 products the workbook is saved to the template path and the
                    // counter restarts at 0; alerts stay off, so no overwrite prompt blocks the
                    // hidden instance.
                    if (i >= 2000)
                    {
                        await HelpersReports.UpdateProgressBarAsync(20, progresdialog, $"Guardando Reporte temporal {i}");
                        // From this save on, wb refers to the file at the template path; the final
                        // save in GenerateExcel writes it to the user's path.
                        wb.SaveAs(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Excel\Kardex\Plantilla KardexProductos.xlsx");
                        app.DisplayAlerts = false;

                        i = 0;
                    }

                    // Checked again after a possible interim save.
                    if (CancelTokenGlobal.IsCancellationRequested) return;

                    RowIteration++;
                    // Same 26-cell separator as the warehouse writer.
                    ListOfArraysRowsC_Or_L.Add(new object[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" }); RowIteration++;

                    BadProducts = new ConcurrentBag<Kardex>();

                    await HelpersReports.UpdateProgressBarAsync(100.0 / ListKardex.Count, progresdialog, $"Escribiendo productos en formatos de Excel");
                    await WriteDataRange("Kardex_Articulos", ListOfArraysRowsC_Or_L, $"B{6}");

                    ListOfArraysRowsC_Or_L.Clear();
                }
            }

            await HelpersReports.UpdateProgressBarAsync(0, progresdialog, "Finalizando reporte de Excel");
        }

        #region SHEET WRITING *****

        /// <summary>
        /// Shows the progress of the sheet writing from zero and lets the window draw it before the
        /// rows start.
        /// </summary>
        async Task WaitForProgressVisibility()
        {
            // Shows both the view's progress and the dialog's bar and resets the bar to zero.
            VisibilityProgress = progresdialog.VisibilityProgress = Visibility.Visible;
            progresdialog.ValueProgress = 0;
            // Awaits an empty action queued at Render priority, so queued work of that priority or
            // higher runs first and the bar is drawn before the Excel work starts.
            await Application.Current.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Leaves in the opening row of the product its stock and cost at InitialDate: a movement
        /// dated before it is taken out of the movements and added to the opening (entries add,
        /// exits take away), as the repository builds the opening.
        /// </summary>
        void GetInitialDate(Kardex item)
        {
            // ToList copies the early movements, so they can be removed from the list inside the
            // loop. Example: an opening of 10 units, an entry of 5 and an exit of 2 dated before
            // InitialDate leave 13 units and neither movement in the list.
            foreach (Kardex movement in item.ListedMovementsToProducts.Where(x => x.Date < InitialDate).ToList())
            {
                // AffectsStocks 1 adds, 2 subtracts, and any other value changes neither stock nor
                // cost while the movement is still removed.
                int sign = movement.AffectsStocks == 1 ? 1 : movement.AffectsStocks == 2 ? -1 : 0;
                item.StockInitial += sign * movement.Units;
                // The cost takes the movement's SpecificCost with the same sign, so InitialCost is
                // an amount, not a unit cost.
                item.InitialCost += sign * movement.SpecificCost;
                // Later rows and totals see only the movements from InitialDate on.
                item.ListedMovementsToProducts.Remove(movement);
            }
        }

        /// <summary>
        /// Completes the rows of the product held in ListOfArraysRowsC_Or_L, which end just above
        /// RowIteration: the opening row keeps its stock just before its cost, its last cell (with
        /// 8 cells from column B the stock is in H, with 7 in G); both move to the columns the
        /// movement rows read the previous balance from, the stock to I and the amount to M. Each
        /// movement row carries its own running stock and amount. The block takes the number
        /// format of the units.
        /// </summary>
        Task GenerateFormulasProduct(int RowIteration, Excel.Worksheet sheet, int RowInitialValues, bool PresentationOrder_ByDate_ModelDoc_Capture_Value)
        {
            // The opening row is the first row of the list, so its sheet row is RowIteration less
            // the rows held. Example: an opening at 6 and movements at 7 and 8 leave RowIteration
            // 9 with 3 rows, so firstRow is 6.
            int firstRow = RowIteration - ListOfArraysRowsC_Or_L.Count;
            // Changed and then stored back at index 0, because Array.Resize gives a new array when
            // the length changes.
            object[] opening = ListOfArraysRowsC_Or_L[0];
            // With 8 cells the stock sits at index 6 (H) and the cost at 7 (I); with 7 cells at 5
            // (G) and 6 (H). Both are blanked, the row grows to 12 cells and they go to index 7
            // (I) and 11 (M).
            object stock = opening[opening.Length - 2], amount = opening[opening.Length - 1];
            opening[opening.Length - 2] = opening[opening.Length - 1] = "";
            Array.Resize(ref opening, Math.Max(opening.Length, 12));
            opening[7] = stock;
            opening[11] = amount;
            ListOfArraysRowsC_Or_L[0] = opening;
            // The number format is set on the sheet cells now, before WriteDataRange sets their
            // values, over the product's rows from G to M.
            sheet.Range[$"G{firstRow}:M{RowIteration - 1}"].NumberFormat = "#,##0.00";
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds the total row of the product at RowIteration, below its rows: its entries and exits
        /// added up over the movement rows (those with a date in column B, not their
        /// characteristics rows), and the stock it ends with, the opening stock (column I of the
        /// opening row) plus those entries less those exits. The row is set in bold.
        /// </summary>
        Task GenerateFormulasFinalProduct(int RowIteration, Excel.Worksheet sheet, int RowInitialValues)
        {
            // Same opening row as in GenerateFormulasProduct, computed before the total joins the
            // list.
            int firstRow = RowIteration - ListOfArraysRowsC_Or_L.Count;
            // A product without movements has nothing to add up.
            bool hasMovements = RowIteration - 1 > firstRow;
            // Only rows with a date in B count, which leaves out characteristics rows that carry
            // hidden units in G or H. Example: opening at 6, rows 7 and 8, total at 9: G9 is
            // =SUMIF(B7:B8,"<>",G7:G8) and I9 is =I6+G9-H9.
            string dates = $"B{firstRow + 1}:B{RowIteration - 1}";
            // The row starts at B, so the label lands in F, entries in G, exits in H and the
            // ending stock in I; without movements the sums are 0 and the ending stock equals the
            // opening.
            ListOfArraysRowsC_Or_L.Add(new object[] { "", "", "", "", "Total Producto",
                hasMovements ? $"=SUMIF({dates},\"<>\",G{firstRow + 1}:G{RowIteration - 1})" : "0",
                hasMovements ? $"=SUMIF({dates},\"<>\",H{firstRow + 1}:H{RowIteration - 1})" : "0",
                $"=I{firstRow}+G{RowIteration}-H{RowIteration}" });
            // Bold is set on the sheet at the total row's position, across B to J, before its
            // values are written.
            sheet.Range[$"B{RowIteration}:J{RowIteration}"].Font.Bold = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the rows as one block on the sheet worksheetName, from the column of firstCell and
        /// below the rows written before on that sheet (the first block starts at firstCell). The
        /// block is as wide as its widest row; shorter rows leave their other cells empty.
        /// </summary>
        Task WriteDataRange(string worksheetName, List<object[]> rows, string firstCell)
        {
            // The sheet is looked up by name in wb; the written count is 0 for a sheet not yet in
            // RowsWrittenBySheet.
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets[worksheetName];
            Excel.Range first = sheet.Range[firstCell];
            RowsWrittenBySheet.TryGetValue(worksheetName, out int written);

            // The block needs at least one row, as Max throws on an empty list; each product block
            // has at least its opening, total and separator.
            int width = rows.Max(row => row.Length);
            // Cells a shorter row does not reach stay null and are written empty.
            object[,] block = new object[rows.Count, width];
            for (int i = 0; i < rows.Count; i++)
                for (int j = 0; j < rows[i].Length; j++)
                    block[i, j] = rows[i][j];

            // Indexes on first are 1-based and relative to it. Example: first B6, 0 written, 3
            // rows of width 26 fill B6:AA8; the count becomes 3 and the next block starts at B9.
            sheet.Range[(Excel.Range)first[written + 1, 1], (Excel.Range)first[written + rows.Count, width]].Value = block;
            RowsWrittenBySheet[worksheetName] = written + rows.Count;
            return Task.CompletedTask;
        }

        #endregion SHEET WRITING *****

        #region ROW BUILDERS *****

        /// <summary>
        /// Adds the row of one movement, with the traceability columns where the product controls
        /// lots, series or petitions, referring to balanceRow, the row of the previous balance,
        /// which it then becomes; a movement with characteristics gets their row below it.
        /// </summary>
        void AddMovementRows(Kardex itemKardex, bool global, ref int balanceRow, ref int RowIteration)
        {
            // Row the movement lands on, kept before the builder moves RowIteration.
            int movementRow = RowIteration;
            // ControllerOfColumnsRequires gives three flags for ExistenceControl; only when all
            // three are false does the movement take the plain row.
            if (ControllerOfColumnsRequires(itemKardex.ExistenceControl) != (false, false, false))
                AddMovementRowWithTraceability(itemKardex, balanceRow, ref ListOfArraysRowsC_Or_L, ref RowIteration);
            else
                AddMovementRow(itemKardex, balanceRow, ref ListOfArraysRowsC_Or_L, ref RowIteration);
            // The next movement's formulas refer to this row; a characteristics row added below
            // does not change it, so the chain skips over it.
            balanceRow = movementRow;

            // String concatenation treats null as empty, so a movement whose three characteristics
            // are all null or empty gets no characteristics row.
            if (string.IsNullOrEmpty(itemKardex.Characteristic1 + itemKardex.Characteristic2 + itemKardex.Characteristic3)) return;
            // The global and local builders produce the same row.
            if (global)
                AddCharacteristicsRowGlobal(itemKardex, ref ListOfArraysRowsC_Or_L, ref RowIteration);
            else
                AddCharacteristicsRowLocal(itemKardex, ref ListOfArraysRowsC_Or_L, ref RowIteration);
        }

        /// <summary>
        /// Joins the non-empty characteristics with " - ", so A, empty and C give "A - C", and adds
        /// one row with that text in F.
        /// </summary>
        internal static void AddCharacteristicsRowGlobal(Kardex item, ref List<object[]> ListOfArraysRowsC, ref int RowIteration)
        {
            string characteristics = "";

            if (!item.Characteristic1.Equals(string.Empty))
                characteristics += item.Characteristic1;

            if (!item.Characteristic2.Equals(string.Empty))
            {
                if (!characteristics.Equals(string.Empty))
                    characteristics += " - ";
                characteristics += item.Characteristic2;
            }

            if (!item.Characteristic3.Equals(string.Empty))
            {
                if (!characteristics.Equals(string.Empty))
                    characteristics += " - ";
                characteristics += item.Characteristic3;
            }

            // Only AffectsStocks 1 or 2 adds a row and moves RowIteration; other values add
            // nothing.
            switch (item.AffectsStocks)
            {
                case 1:
                    // Entry: the hidden units go to G, the entry units column; an exit puts them
                    // in H.
                    ListOfArraysRowsC.Add(new object[] { "", "", "", "", characteristics, item.UnitsHiden });
                    RowIteration++;
                    break;
                case 2:
                    ListOfArraysRowsC.Add(new object[] { "", "", "", "", characteristics, "", item.UnitsHiden });
                    RowIteration++;
                    break;
            }
        }

        /// <summary>
        /// Builds a movement row like AddMovementRow with its numbers as text, then adds lot,
        /// series and petition columns when ExistenceControl asks for them; RowReferenceFormula is
        /// the row of the previous balance.
        /// </summary>
        internal static void AddMovementRowWithTraceability(Kardex item, int RowReferenceFormula, ref List<object[]> ListOfArraysRows, ref int RowIteration)
        {
            bool controlsLots = false;
            bool controlsSeries = false;
            bool controlsPetitions = false;

            // ExistenceControl sets the flags as the cases list; 17 also switches the units to
            // LayerUnits below, and a value not listed leaves all three off.
            switch (item.ExistenceControl)
            {
                case 4:
                    controlsSeries = true;
                    break;
                case 8:
                case 9:
                    controlsPetitions = true;
                    break;
                case 12:
                    controlsPetitions = true;
                    controlsSeries = true;
                    break;
                case 16:
                case 17:
                    controlsLots = true;
                    break;
                case 20:
                    controlsLots = true;
                    controlsSeries = true;
                    break;
                case 24:
                case 25:
                    controlsLots = true;
                    controlsPetitions = true;
                    break;
                case 28:
                    controlsLots = true;
                    controlsPetitions = true;
                    controlsSeries = true;
                    break;
            }

            // The date goes as a =DATE(year,month,day) formula, so Excel gets a real date whatever
            // its language settings; series, invoice, concept and warehouse follow, filling B to
            // F.
            List<object> row = new List<object> { string.Format("=DATE({0:yyyy,MM,dd})", item.Date), item.Serie, UtilitiesForExcel.NormaliceTextCodesForExcel(item.Invoice.ToString()), item.NameConcept, item.WareHouseName };

            // The row is written from column B, so inbound units are in G, outbound in H, the
            // stock in I, the unit cost in J, the amounts in K and L and the running amount in M.
            // Running stock is the previous balance plus inbound minus outbound: with reference
            // row 10 and row 11 it is =I10+G11-H11.
            string stockFormula = $"=I{RowReferenceFormula}+G{RowIteration}-H{RowIteration}";
            // A movement with a serial number counts as one unit of a series-controlled product,
            // and as zero without one.
            string serieUnits = $"{(!string.IsNullOrEmpty(item.NumberSerie) ? 1 : 0)}";

            switch (item.AffectsStocks)
            {
                case 1:
                    {
                        // Unit cost is the amount over the units, written as 0 instead of a
                        // formula when there is no cost. Example: K12 of 150 over G12 of 3 gives
                        // 50.
                        string costFormula = item.SpecificCost == 0 ? "0" : $"=K{RowIteration}/G{RowIteration}";

                        // For series-controlled products the amount is one unit's cost,
                        // SpecificCost over Units; for ExistenceControl 17 it is the cost of the
                        // layer, e.g. a cost of 100 over 4 units with 2 layer units gives 50;
                        // otherwise Units and SpecificCost as they come. Units of 0 write 0.
                        if (controlsSeries)
                            row.AddRange(new object[] { serieUnits, "", stockFormula, costFormula, item.Units != 0 ? $"{item.SpecificCost / item.Units}" : "0", "" });
                        else if (item.ExistenceControl == 17)
                            row.AddRange(new object[] { $"{item.LayerUnits}", "", stockFormula, costFormula, item.Units != 0 ? $"{item.SpecificCost / item.Units * item.LayerUnits}" : "0", "" });
                        else
                            row.AddRange(new object[] { $"{item.Units}", "", stockFormula, costFormula, $"{item.SpecificCost}", "" });
                        break;
                    }
                case 2:
                    {
                        // Exits mirror entries: units in H, amount in L and unit cost =L/H.
                        string costFormula = item.SpecificCost == 0 ? "0" : $"=L{RowIteration}/H{RowIteration}";

                        if (controlsSeries)
                            row.AddRange(new object[] { "", serieUnits, stockFormula, costFormula, "", item.Units != 0 ? $"{item.SpecificCost / item.Units}" : "0" });
                        else if (item.ExistenceControl == 17)
                            row.AddRange(new object[] { "", $"{item.LayerUnits}", stockFormula, costFormula, "", item.Units != 0 ? $"{item.SpecificCost / item.Units * item.LayerUnits}" : "0" });
                        else
                            row.AddRange(new object[] { "", $"{item.Units}", stockFormula, costFormula, "", $"{item.SpecificCost}" });
                        break;
                    }
            }

            // Running amount: M of the previous balance plus this row's entry amount less its exit
            // amount, e.g. =M10+K11-L11.
            row.Add($"=M{RowReferenceFormula}+K{RowIteration}-L{RowIteration}");

            // Lot number and expiration date go to N and O when lots are controlled and the lot is
            // neither "0" nor empty; otherwise two empty cells keep the series in P.
            if (controlsLots && !(item.LotNumber.Equals("0") || item.LotNumber.Equals("")))
            {
                row.Add(item.LotNumber);
                row.Add(string.Format("=DATE({0:yyyy,MM,dd})", item.ExpirationDate));
            }
            else
            {
                row.Add("");
                row.Add("");
            }

            // Series number in P, passed through NormaliceTextCodesForExcel, or empty.
            if (controlsSeries)
                row.Add(string.IsNullOrEmpty(item.NumberSerie) ? "" : UtilitiesForExcel.NormaliceTextCodesForExcel(item.NumberSerie.ToString()));
            else
                row.Add("");

            // Petition columns Q to V hold number, date, customs number, customs, KeySat and
            // exchange rate, or six empty cells for a "0" or empty petition; without petition
            // control the row ends at P.
            if (controlsPetitions)
            {
                if (item.Petition.Equals("0") || item.Petition.Equals(""))
                {
                    row.AddRange(new object[] { "", "", "", "", "", "" });
                }
                else
                {
                    row.Add(item.Petition);
                    row.Add(string.Format("=DATE({0:yyyy,MM,dd})", item.PetitionDate));
                    row.Add(item.CustumsNumber);
                    row.Add(item.Customs);
                    row.Add(item.KeySat);
                    row.Add(item.ExchangeRate);
                }
            }

            ListOfArraysRows.Add(row.ToArray());
            // Moves by exactly the one row added, so RowIteration stays the next free row.
            RowIteration++;
        }

        internal static void AddMovementRow(Kardex item, int RowReferenceFormula, ref List<object[]> ListOfArraysRowsC, ref int RowIteration)
        {
            List<object> row = new List<object> { string.Format("=DATE({0:yyyy,MM,dd})", item.Date), item.Serie, UtilitiesForExcel.NormaliceTextCodesForExcel(item.Invoice.ToString()), item.NameConcept, item.WareHouseName };

            switch (item.AffectsStocks)
            {
                case 1:
                    row.Add(item.Units);
                    row.Add("");
                    row.Add($"=I{RowReferenceFormula}+G{RowIteration}-H{RowIteration}");
                    // The unit cost formula is written only when there is a cost; otherwise 0.
                    row.Add(item.SpecificCost == 0 ? "0" : $"=K{RowIteration}/G{RowIteration}");
                    row.Add(item.SpecificCost);
                    row.Add("");
                    break;
                case 2:
                    row.Add("");
                    row.Add(item.Units);
                    row.Add($"=I{RowReferenceFormula}+G{RowIteration}-H{RowIteration}");
                    row.Add(item.SpecificCost == 0 ? "0" : $"=L{RowIteration}/H{RowIteration}");
                    row.Add("");
                    row.Add(item.SpecificCost);
                    break;
            }

            // Running amount chained like the stock, from M of the reference row.
            row.Add($"=M{RowReferenceFormula}+K{RowIteration}-L{RowIteration}");

            ListOfArraysRowsC.Add(row.ToArray());
            RowIteration++;
        }

        /// <summary>
        /// Same row as AddCharacteristicsRowGlobal, used by the warehouse kardex.
        /// </summary>
        internal static void AddCharacteristicsRowLocal(Kardex item, ref List<object[]> ListOfArraysRowsC_Or_L, ref int RowIteration)
        {
            string characteristics = "";

            if (!item.Characteristic1.Equals(string.Empty))
                characteristics += item.Characteristic1;

            if (!item.Characteristic2.Equals(string.Empty))
            {
                if (!characteristics.Equals(string.Empty))
                    characteristics += " - ";
                characteristics += item.Characteristic2;
            }

            if (!item.Characteristic3.Equals(string.Empty))
            {
                if (!characteristics.Equals(string.Empty))
                    characteristics += " - ";
                characteristics += item.Characteristic3;
            }

            switch (item.AffectsStocks)
            {
                case 1:
                    ListOfArraysRowsC_Or_L.Add(new object[] { "", "", "", "", characteristics, item.UnitsHiden });
                    RowIteration++;
                    break;
                case 2:
                    ListOfArraysRowsC_Or_L.Add(new object[] { "", "", "", "", characteristics, "", item.UnitsHiden });
                    RowIteration++;
                    break;
            }
        }

        #endregion ROW BUILDERS *****
    }
}
