/*
 * View model for the low-rotation product report. It loads the warehouse list and product
 * classification, checks the filter inputs, and asks the product repository for slow-movement
 * rows. It then derives each row's sold ratio and ending existence, filters the rows and fills the
 * grid and its totals. Calculate only fills the grid. Export first runs the same processing, then
 * builds an Excel workbook through COM interop and opens the saved file. Both commands share the
 * cancellation token source and the progress properties, and the export also shares the Excel
 * objects held in app, wb and ws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Office.Interop.Excel;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.UI.Documents.DocumentDetail;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Dialogs;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Window = System.Windows.Window;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;

namespace Tablero_Comercial.UI.Inventory.LowRotationProduct
{
    /// <summary>
    /// Rows in DgvProductList are SlowMovement items whose Percentage and Existence are computed
    /// here, not read from the repository.
    /// </summary>
    class LowRotationProductViewModel : ProductViewModelBase
    {
        /// <summary>
        /// Holds the reference ratio from the last processing run, for example 0.10 when
        /// TextPercentaje was "10". The Excel title reads it later.
        /// </summary>
        private double PercentRef;
        #region Public Properties
        public List<SelectItem> WarehouseList { get; set; }
        /// <summary>
        /// The getter depends only on the Excel permission; the setter ignores the value and just
        /// raises the change notification.
        /// </summary>
        public Visibility V_Export
        {
            get
            {
                if (!Authorization.A_LowRotationProduct.Excel) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set => OnPropertyChanged("V_Export");
        }
        //Calculate data Warehouse - Product
        private int _TotalRecords;
        /// <summary>
        /// TotalRecords counts grid rows; TotalProducts counts distinct product ids, so a product
        /// on several rows counts once.
        /// </summary>
        public int TotalRecords
        {
            get => _TotalRecords;
            set
            {
                _TotalRecords = value;
                OnPropertyChanged(nameof(TotalRecords));
            }
        }
        private int _TotalProducts;
        public int TotalProducts
        {
            get => _TotalProducts;
            set
            {
                _TotalProducts = value;
                OnPropertyChanged(nameof(TotalProducts));
            }
        }
        private double _TotalPurchase;
        public double TotalPurchase
        {
            get => _TotalPurchase;
            set
            {
                _TotalPurchase = value;
                OnPropertyChanged(nameof(TotalPurchase));
            }
        }
        private double _TotalSales;
        public double TotalSales
        {
            get => _TotalSales;
            set
            {
                _TotalSales = value;
                OnPropertyChanged(nameof(TotalSales));
            }
        }
        private double _TotalExstence;
        public double TotalExistence
        {
            get => _TotalExstence;
            set
            {
                _TotalExstence = value;
                OnPropertyChanged(nameof(TotalExistence));
            }
        }
        private double _TotalCost;
        public double TotalCost
        {
            get => _TotalCost;
            set
            {
                _TotalCost = value;
                OnPropertyChanged(nameof(TotalCost));
            }
        }
        /// <summary>
        /// When set, only rows whose rounded ending existence is above zero are kept.
        /// </summary>
        private bool _IsChecked_ProductWithStock;
        public bool IsChecked_ProductWithStock
        {
            get => _IsChecked_ProductWithStock;
            set
            {
                _IsChecked_ProductWithStock = value;
                OnPropertyChanged(nameof(IsChecked_ProductWithStock));
            }
        }
        private bool _isChecked_IncludeDisabledProducts;
        public bool IsChecked_IncludeDisabledProducts {
            get => _isChecked_IncludeDisabledProducts;
            set {
                _isChecked_IncludeDisabledProducts = value;
                OnPropertyChanged(nameof(IsChecked_IncludeDisabledProducts));
            }
        }
        /// <summary>
        /// Set by the grid; the details command uses its SortMemberPath to decide whether a
        /// document can be opened.
        /// </summary>
        private DataGridColumn _CurrentColumn;

        public DataGridColumn CurrentColumn {
            get => _CurrentColumn;
            set {
                _CurrentColumn = value;
                OnPropertyChanged(nameof(CurrentColumn));
            }
        }

        /// <summary>
        /// The two sales flags act as a pair: Calculate and Export are enabled only when exactly
        /// one of them is true.
        /// </summary>
        private bool _IsChecked_Sales_WithoutSales;

        public bool IsChecked_Sales_WithoutSales {
            get => _IsChecked_Sales_WithoutSales;
            set {
                _IsChecked_Sales_WithoutSales = value;
                OnPropertyChanged(nameof(IsChecked_Sales_WithoutSales));
            }
        }

        private bool _IsChecked_Sales_WithSales;
        public bool IsChecked_Sales_WithSales
        {
            get => _IsChecked_Sales_WithSales;
            set
            {
                _IsChecked_Sales_WithSales = value;
                OnPropertyChanged(nameof(IsChecked_Sales_WithSales));
            }
        }

        /// <summary>
        /// Parsed as a percentage, with "10" meaning 10%. It is used only when
        /// IsChecked_Sales_WithSales is set.
        /// </summary>
        private string _TextPercentaje = "10";

        public string TextPercentaje
        {
            get => _TextPercentaje;
            set
            {
                _TextPercentaje = value;
                OnPropertyChanged(nameof(TextPercentaje));
            }
        }

        private List<SlowMovement> _DgvProductList;
        public List<SlowMovement> DgvProductList
        {
            get => _DgvProductList;
            set
            {
                _DgvProductList = value;
                OnPropertyChanged(nameof(DgvProductList));
            }
        }

        /// <summary>
        /// The selected grid row; its IdDocument feeds the document detail dialog.
        /// </summary>
        private SlowMovement _DgvProductCurrent;
        public SlowMovement DgvProductCurrent
        {
            get => _DgvProductCurrent;
            set
            {
                _DgvProductCurrent = value;
                OnPropertyChanged(nameof(DgvProductCurrent));
            }
        }

        //Context SearchAproximation
        private Components.SearchAproximation.SearchAproximationViewModel _searchAproxContext = new(new Data.Repositories.ProductRepository(), null, TypoProduc.ProductPackages);
        /// <summary>
        /// Supplies the initial and final product codes for the report range.
        /// </summary>
        public Components.SearchAproximation.SearchAproximationViewModel SearchAproxContext
        {
            get => _searchAproxContext;
            set
            {
                _searchAproxContext = value;
                OnPropertyChanged(nameof(SearchAproxContext));
            }
        }
        #endregion
        #region Commands

        public ICommand ClaCommand { get; protected set; }
        public ICommand WarehouseCommand { get; protected set; }
        public ICommand DetailsMovementsCommand { get; protected set; }
        public ICommand CalculateCommand { get; protected set; }

        #endregion

        /// <summary>
        /// async void and started from the constructor without awaiting, so WarehouseList stays
        /// null until the store query completes; CanWarehouse tolerates that with its
        /// null-conditional count.
        /// </summary>
        protected async override void LoadAsync()
        {
            this.WarehouseList = await this.StoreRepository.GetStoreAll(RuntimeEnvironment.LevelUser);
            await this.InitialicedClassificationProducto();
        }

        /// <summary>
        /// Wires every command to its execute and can-execute pair before starting the asynchronous
        /// load.
        /// </summary>
        public LowRotationProductViewModel()
        {
            this.CalculateCommand = new ViewModelCommand(this.ExecuteCalculateCommandAsync, CanCalculate);
            this.CancelCommand = new ViewModelCommand(this.ExecuteCancelCommand, CanCancel);
            this.ClaCommand = new ViewModelCommand(this.ExecuteProductClaCommand);
            this.ExeReportCommand = new ViewModelCommand(this.ExecuteReportCommandAsync, CanExeReport);
            this.WarehouseCommand = new ViewModelCommand(this.ExecuteWarehouseCommand, CanWarehouse);
            this.DetailsMovementsCommand = new RelayCommand<Object>(ExecuteDetailsMovementsCommand, CanDetailsMovements);
            // Starting with "without sales" checked makes the two sales flags differ, which the
            // can-execute checks require.
            this.IsChecked_Sales_WithoutSales = true;
            this.LoadAsync();
        }

        #region Comands logic
        //Details movements command
        private bool CanDetailsMovements(object obj)
        {
            // Needs access permission, a current cell column and a selected row, because the
            // execute method dereferences the last two.
            return Authorization.A_LowRotationProduct.Access && 
                this.CurrentColumn != null && 
                DgvProductCurrent != null;
        }

        private void ExecuteDetailsMovementsCommand(object obj)
        {
            // Only the date and purchase serie/folio columns link to a document. Clicks in any
            // other column do nothing.
            if (this.CurrentColumn.SortMemberPath.Equals("Date") || this.CurrentColumn.SortMemberPath.Equals("BuySerieFolio")) {
                Window main = null;
                // Looks up the open MainView so it can own the modal dialog; main stays null if
                // none is found.
                foreach (Window window in Application.Current.Windows) {
                    if (window is MainView) {
                        main = window as Window;
                        break;
                    }
                }
                // Passes the Excel permission on, so the detail dialog receives the same export
                // right as this report.
                var document = new DocumentDetailView(main, DgvProductCurrent.IdDocument, Authorization.A_LowRotationProduct.Excel);
                document.ShowDialog();
            }
        }

        //Warehouse command
        private bool CanWarehouse(object obj)
        {
            // Enabled only after LoadAsync has produced at least one warehouse.
            return (Authorization.A_LowRotationProduct?.Access ?? false) && (this.WarehouseList?.Count > (int)0);
        }
        //Command calculate
        private bool CanCalculate(object obj)
        {
            // All conditions must hold: access permission, both range codes non-empty, both dates
            // set, exactly one sales mode, a percentage when "with sales" is chosen, and a
            // classification.
            return (Authorization.A_LowRotationProduct?.Access ?? false) && 
                this.SearchAproxContext?.SearchSelectInitial?.Code?.Length > 0 && 
                this.SearchAproxContext?.SearchSelectFinal?.Code?.Length > 0 &&
                (this.InitialDate != null && this.FinalDate != null) &&
                (this.IsChecked_Sales_WithoutSales != this.IsChecked_Sales_WithSales) &&
                (!this.IsChecked_Sales_WithSales || (this.TextPercentaje?.Length > 0)) &&
                this.ClassificationProduct!=null;
        }

        protected override bool CanExeReport(object param)
        {
            // The same rules as CanCalculate, plus the Excel export permission.
            return (Authorization.A_LowRotationProduct?.Access ?? false) && 
                (Authorization.A_LowRotationProduct?.Excel??false) && 
                this.SearchAproxContext?.SearchSelectInitial?.Code?.Length > 0 && 
                this.SearchAproxContext?.SearchSelectFinal?.Code?.Length > 0 && 
                (this.InitialDate != null && this.FinalDate != null) && 
                (this.IsChecked_Sales_WithoutSales != this.IsChecked_Sales_WithSales) && 
                (!this.IsChecked_Sales_WithSales || (this.TextPercentaje?.Length > 0)) &&
                this.ClassificationProduct != null;
        }

        private async void ExecuteCalculateCommandAsync(object obj)
        {
            // Each run gets a fresh token source, so a cancel from an earlier run does not stop
            // this one.
            this.CancelTokenGlobal = new System.Threading.CancellationTokenSource();
            this.IsCancelVisibility = Visibility.Visible;
            (obj as Button).IsEnabled = false;
            // The command parameter must be the triggering Button. It is disabled while the query
            // runs and re-enabled afterwards, whether or not validation passed.
            if (await this.ValidateForm()) {
                await this.ActionsForDataProcess();
            }
            (obj as Button).IsEnabled = true; 
            this.IsCancelVisibility = Visibility.Collapsed;
            this.VisibilityProgress = Visibility.Collapsed;
            this.DescriptionLabelProgress = "";
            Mouse.OverrideCursor = null;
        }

        protected override async void ExecuteReportCommandAsync(Object obj)
        {
            this.CancelTokenGlobal = new System.Threading.CancellationTokenSource();
            this.IsCancelVisibility = Visibility.Visible;
            (obj as Button).IsEnabled = false;
            if (await this.ValidateForm()) {
                (string path, bool isWrite) = await this.Dialog();
                // isWrite is false when the save dialog was dismissed or the chosen file is open,
                // and then nothing is queried or exported.
                if (isWrite) {
                    await this.ActionsForDataProcess();
                    // GenerateExcel throws OperationCanceledException after a cancel; this catch
                    // shows its message but skips logging and the error dialog when the token was
                    // cancelled.
                    try {
                        await this.GenerateExcel(path);
                        System.Diagnostics.Process.Start(path);
                    } catch(Exception ex) {
                        MessageBox.Show(ex.Message);
                        // Only real failures are logged and make Excel quit; after a cancel,
                        // GenerateExcel has already closed the workbook and quit.
                        if (!this.CancelTokenGlobal.Token.IsCancellationRequested) {
                            Configuracion.GuardarError("TrowIn: LowRotationProductViewModel.ExecuteReportCommand\tErrorMessage:" + ex.Message);
                            MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo \n" + ex.Message, "Error en generación de excel");
                            app.Quit();
                        }
                    } finally {
                        // Releases the COM references to the worksheet, workbook and application
                        // on every path once export was attempted, and nulls the fields so a later
                        // export creates new ones.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                        ws = null;
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                        wb = null;
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                        app = null;
                    }
                }
            }
            (obj as Button).IsEnabled = true; 
            this.IsCancelVisibility = Visibility.Collapsed;
            this.VisibilityProgress = Visibility.Collapsed;
            this.DescriptionLabelProgress = "";
            Mouse.OverrideCursor = null;
        }
        #endregion
        #region Helpers methods
        private async Task<bool> ValidateForm()
        {
            // May replace the typed codes with valid entries, so the range check below sees the
            // corrected codes.
            await this.SearchAproxContext.ValidateOrReplaceWithValidElement();
            // Either failing check ends validation with false.
            if (!this.IsValidRangeDate(this.InitialDate, this.FinalDate) || !this.IsValidRangeCode(this.SearchAproxContext.SearchSelectInitial.Code, this.SearchAproxContext.SearchSelectFinal.Code, "Productos")) {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        private async Task ActionsForDataProcess()
        {
            // Builds the repository filter. Checked warehouse ids are joined with commas, so
            // checking ids 1 and 3 gives "1,3".
            FilterReport Filter = new() {
                InitialCode = this.SearchAproxContext.SearchSelectInitial.Code,
                FinalCode = this.SearchAproxContext.SearchSelectFinal.Code,
                InitialDate = this.InitialDate,
                FinalDate = this.FinalDate,
                ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(this.ClassificationProduct.ArrayOfClassifier, true),
                IdWarehouseSelect = string.Join(",", this.WarehouseList.Where(item => item.IsChecked).Select(item => item.Id).ToList()),
                IsItIncludeDisabledProducts = this.IsChecked_IncludeDisabledProducts
            };
            List<SlowMovement> SlowMList = new();
            //PARTE 1
            this.IsIndeterminate = true;
            this.VisibilityProgress = Visibility.Visible;
            this.DescriptionLabelProgress = "Consultando Base de datos";
            //PARTE 2
            try {
                // The query runs on a worker thread. If it is cancelled, the exception is
                // swallowed and SlowMList stays empty, so the grid ends up empty.
                await Task.Run(async () => {
                    SlowMList = await this.ProductRepository.GetProductSlowMovement(
                        Filter,
                        this.CancelTokenGlobal.Token);
                }, this.CancelTokenGlobal.Token);
            } catch (TaskCanceledException) { }
            this.IsIndeterminate = false;
            double percentRef = 0;
            // Double.Parse follows the current culture. Text that cannot be parsed shows a warning
            // and leaves the reference at 0, so "with sales" keeps only rows whose ratio is 0 or
            // less.
            try {
                percentRef = Double.Parse(this.TextPercentaje);
            } catch (Exception) {
                System.Windows.MessageBox.Show("Error no se puede convertir otros caracteres en porcentaje, \n Se utilizara 0% como porcentaje de referencia", "Verifique Campos", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Turns the percentage into a ratio: "10" becomes 0.10, which is compared against
            // item.Percentage below.
            percentRef /= 100;
            this.PercentRef = percentRef;
            int countProcess = 0;
            this.DescriptionLabelProgress = "Procesando Datos";
            // Select and Where are lazy, so the progress updates and the per-row calculations all
            // happen inside the final ToList.
            this.DgvProductList = SlowMList.Select(item => {
                countProcess++;
                this.SetValueProgress(countProcess, SlowMList.Count);
                // Percentage is the share of available stock that was sold. With initial 10,
                // incoming 10 and output 5: 5*100/20 = 25, then /100 = 0.25. When nothing was
                // available it is 0, which avoids dividing by zero.
                item.Percentage = (item.InitialExistence + item.Icome) != 0 ? (item.Output * 100) / (item.InitialExistence + item.Icome) /100 : 0;
                // Ending existence: with the numbers above, 10 + 10 - 5 = 15.
                item.Existence = item.InitialExistence + item.Icome - item.Output;
                return item;
            }).Where(item => {
                // Rows with no stock and no movement are always dropped, whatever the other
                // options are.
                if (item.InitialExistence == 0 && item.Icome == 0 && item.Output == 0 && item.Existence == 0) {
                    return false;
                } else {
                    bool isWithStock = false;
                    // The existence is rounded to RuntimeEnvironment.UnitsDecimals first; with 2
                    // decimals, 0.004 rounds to 0.00 and the row is excluded.
                    if (this.IsChecked_ProductWithStock) {
                        isWithStock |= Math.Round((double)item.Existence, RuntimeEnvironment.UnitsDecimals, MidpointRounding.AwayFromZero) > 0;
                    } else {
                        isWithStock = true;
                    }
                    // "With sales" keeps rows whose sold ratio does not exceed the reference: with
                    // 0.10, a row at 0.25 is dropped and a row at 0.05 is kept.
                    if (this.IsChecked_Sales_WithSales) {
                        return percentRef >= item.Percentage && isWithStock;
                    } else if (this.IsChecked_Sales_WithoutSales) {
                        // "Without sales" keeps rows with no output, or negative output.
                        return item.Output <= 0 && isWithStock;
                    }
                }
                return false;
            }).ToList();
            this.VisibilityProgress = Visibility.Collapsed;
            this.SetterTotals();
        }

        private void SetterTotals()
        {
            // Must run after DgvProductList is assigned, since every total is taken from the
            // filtered list.
            this.TotalRecords = this.DgvProductList.Count;
            this.TotalProducts = this.DgvProductList.Select(x => x.IdProduct).Distinct().Count();
            double TotalPurchase = 0;
            double TotalSales = 0;
            double TotalExistence = 0;
            double TotalCost = 0;
            // Sums into locals and assigns each property once at the end, so each total raises a
            // single change notification.
            this.DgvProductList.ForEach((row) => {
                TotalPurchase += row.Icome;
                TotalSales += row.Output;
                TotalExistence += row.Existence;
                TotalCost += row.Cost;
            });
            this.TotalPurchase = TotalPurchase;
            this.TotalSales = TotalSales;
            this.TotalExistence = TotalExistence;
            this.TotalCost = TotalCost;
        }

        private async Task<(string path, bool isWrite)> Dialog()
        {
            // Reports default to a "Reportes Tablero" folder under the company path, which is
            // created if it does not exist.
            string carpeta = Properties.Settings.Default.CompanyRoute + "\\Reportes Tablero";
            if (!System.IO.Directory.Exists(carpeta)) {
                System.IO.Directory.CreateDirectory(carpeta);
            }
            string extra = string.Empty;
            // The file name suffix matches the selected sales mode.
            if(IsChecked_Sales_WithoutSales){
                extra += "_SinVentas";
            }else if(IsChecked_Sales_WithSales){
                extra += "_ConVentas";
            }
            var SaveFile = new Microsoft.Win32.SaveFileDialog {
                InitialDirectory = carpeta,
                DefaultExt = ".xlsx",
                Filter = "Libros de Excel (.xlsx)|*.xlsx",
                FileName = string.Format("Productos-de-baja-rotacion{0}_{1:dd-MM-yyyy}_{2:dd-MM-yyyy}", extra, this.InitialDate, this.FinalDate)
            };
            // ShowDialog returns bool?, so the comparison with true also treats null as a cancel.
            if (SaveFile.ShowDialog()==true) {
                // An existing file is deleted here so SaveAs can write to the path later. A file
                // open elsewhere stops the export instead.
                if (System.IO.File.Exists(SaveFile.FileName)) {
                    System.IO.FileInfo fileInfo = new(SaveFile.FileName);
                    if (ArchivoAbierto(fileInfo)) {
                        MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return await Task.FromResult(("", false));
                    } else {
                        System.IO.File.Delete(SaveFile.FileName);
                    }
                }
                return await Task.FromResult((SaveFile.FileName, true));
            }
            return await Task.FromResult(("", false));
        }
        private async Task GenerateExcel(string path)
        {
            // The wait cursor is reset by the calling command after the export finishes or fails.
            Mouse.OverrideCursor = Cursors.Wait;
            this.app = new Microsoft.Office.Interop.Excel.Application();
            this.wb = this.app.Workbooks.Add(Type.Missing);
            this.ws = this.wb.Worksheets[1];
            Range xlRange = this.ws.UsedRange;
            // Data starts at row 8. The column headers go on row 7, and rows 1 to 6 are left for
            // the report header block written by HeaderExportWorksheetBy.
            int RowInitialValues = 8;
            int Columns = 0;
            try {
                // The workbook is filled on a worker thread using the shared app, wb and ws
                // fields. A cancel before the task starts ends up in the TaskCanceledException
                // catch.
                await Task.Run(async () => {
                    #region PARTE 3
                    //Configuración inicial de excel
                    //GenerandoEncabezado
                    this.IsIndeterminate = true;
                    this.DescriptionLabelProgress = "Generando encabezados de excel";
                    this.VisibilityProgress = Visibility.Visible;
                    // The code descriptions become "(Ninguno)" and an empty string when the codes
                    // are empty, and "Al: " is added before the final code.
                    string ProductIni = string.IsNullOrEmpty(this.SearchAproxContext.SearchSelectInitial.Code) ? "(Ninguno)" : this.SearchAproxContext.SearchSelectInitial.Code;
                    string ProductFin = string.IsNullOrEmpty(this.SearchAproxContext.SearchSelectFinal.Code) ? "" : "Al: " + this.SearchAproxContext.SearchSelectFinal.Code;
                    ParamsHeaderExportWorksheet paramsHeaderExport = new() 
                    {
                        Workbook = this.wb,
                        Worksheet = this.ws,
                        FirstColumn = 1,
                        LastColumn = 10,
                        SystemName = RuntimeEnvironment.SystemName,
                        SystemVersion = RuntimeEnvironment.Version,
                        DTGeneration = DateTime.Now,
                        Company = Properties.Settings.Default.CompanyName,
                        ExportTitle = 
                            this.IsChecked_Sales_WithSales ? 
                            $"Productos de baja rotación con ventas en {this.PercentRef * 100}%" : 
                            (this._IsChecked_Sales_WithoutSales ? "Productos de baja rotación sin ventas" : ""),
                        DescriptionLabel1 = $"Fecha Inicial {this.InitialDate:dd/MM/yyyy} Fecha Final {this.FinalDate:dd/MM/yyyy}",
                        DescriptionLabel2 = "Del Producto: " + ProductIni + " " + ProductFin
                    };
                    Headers.HeaderExportWorksheetBy(paramsHeaderExport);
                    var header = new List<object> 
                    {
                        "Código",
                        "Producto",
                        "Almacén",
                        "Fecha de entrada",
                        "Ultima Compra",
                        "Existencia Inicial",
                        "Compras",
                        "Ventas",
                        "Porcentaje",
                        "Existencia"
                    };
                    // The cost column appears only for users with sales utility access, so the
                    // sheet has 10 or 11 columns.
                    if (RuntimeEnvironment.SalesUtilityAccess) {
                        header.Add("Costo");
                    }
                    Columns = header.Count;
                    ParamsHeaderColumnsWorksheet paramsHeader = new() 
                    {
                        Workbook = this.wb,
                        Worksheet = this.ws,
                        ColumnHeaders = header.ToArray(),
                        Row = (uint)(RowInitialValues - 1),
                        LeftColumn = 1,
                        IsWithAutoFilter = true,
                        InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                        FontColor = RuntimeEnvironment.FontColorHeaders
                    };
                    Headers.HeaderColumnsWorksheetBy(paramsHeader);
                    #endregion
                    // The values go into a single 2-D array and are written with one Range.Value
                    // assignment, which avoids a COM call per cell.
                    object[,] values = new object[this.DgvProductList.Count, Columns];
                    this.IsIndeterminate = false;
                    this.DescriptionLabelProgress = "Rellenado Excel";
                    int count = 0;
                    #region PARTE 4
                    //Rellenar datos
                    foreach (var item in this.DgvProductList) {
                        // A cancel stops filling early; count then holds only the rows already
                        // written.
                        if(this.CancelTokenGlobal.Token.IsCancellationRequested) {
                            break;
                        }
                        values[count, 0] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeProduct);
                        values[count, 1] = item.NameProduct ?? "";
                        values[count, 2] = item.NameStore ?? "";
                        // Writes the entry date as an Excel DATE formula built from year, month
                        // and day.
                        values[count, 3] = $"=DATE({item.Date:yyyy,MM,dd})";
                        values[count, 4] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.BuySerieFolio);
                        values[count, 5] = $"{item.InitialExistence}";
                        values[count, 6] = $"{item.Icome}";
                        values[count, 7] = $"{item.Output}";
                        values[count, 8] = $"{item.Percentage}";
                        values[count, 9] = $"{item.Existence}";
                        if (RuntimeEnvironment.SalesUtilityAccess) {
                            values[count, 10] = $"{item.Cost}";
                        }
                        count++;
                        await this.SetValueProgress(count, this.DgvProductList.Count);
                    }
                    // The last column letter is derived from the column count, so the same code
                    // covers the 10 and 11 column layouts.
                    string letter = this.GetExcelColumnName(Columns);
                    // With no rows, the sheet keeps only its headers, with no totals or number
                    // formats.
                    if (count > 0) {
                        this.IsIndeterminate = true;
                        // Covers the data block from row 8; with 3 rows, that is A8 down to row 10
                        // in the last column.
                        Range _range = xlRange.Range[string.Format("A{0}:{1}{2}", RowInitialValues, letter, RowInitialValues + count - 1)];
                        _range.Value = values;
                        _range.Borders.LineStyle = XlLineStyle.xlContinuous;
                        //Colocar Totales esto se realiza desde excel en la operacion (Alto)
                        if (RuntimeEnvironment.SalesUtilityAccess) {
                            // FormulaLocal takes the Spanish function name. The totals row is two
                            // rows below the last data row (row 12 for 3 rows), leaving one blank
                            // row. The F column reference is relative, so each column in the
                            // target areas sums its own column.
                            xlRange.Range[string.Format("F{0}:H{1}, J{2}:K{3}", RowInitialValues + count + 1, RowInitialValues + count + 1, RowInitialValues + count + 1, RowInitialValues + count + 1)].FormulaLocal = $"=SUBTOTALES(9, F${RowInitialValues}:F${RowInitialValues + count - 1})";
                        } else {
                            xlRange.Range[string.Format("F{0}:H{1}, J{2}", RowInitialValues + count + 1, RowInitialValues + count + 1, RowInitialValues + count + 1)].FormulaLocal = $"=SUBTOTALES(9, F${RowInitialValues}:F${RowInitialValues + count - 1})";
                        }
                        // The total percentage is recomputed from the total initial, purchase and
                        // sales cells rather than summed, using the same formula as the per-row
                        // ratio.
                        xlRange.Range[string.Format("I{0}", RowInitialValues + count + 1)].FormulaLocal = $"=SI(($F${RowInitialValues + count + 1}+$G${RowInitialValues + count + 1})<>0,($H${RowInitialValues + count + 1}*100/($F${RowInitialValues + count + 1}+$G${RowInitialValues + count + 1}))/100,0)";
                        // Borders and bold apply from the "Total" label in column E to the last
                        // column.
                        Range r3 = xlRange.Range[string.Format("E{0}:{1}{2}", RowInitialValues + count + 1, letter, RowInitialValues + count + 1)];
                        if (r3 != null) {
                            r3.Borders.LineStyle = XlLineStyle.xlContinuous;
                            r3.Font.Bold = true;
                        }
                        xlRange.Range[string.Format("E{0}", RowInitialValues + count + 1)].Value = "Total";
                        // The start row 8 is written literally here and equals RowInitialValues.
                        xlRange.Range[string.Format("F{0}:H{1}, J{2}:J{3}", 8, RowInitialValues + count + 1, 8, RowInitialValues + count + 1)].NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                        xlRange.Range[string.Format("I{0}:I{1}", 8, RowInitialValues + count + 1)].NumberFormat = "0.00 % _); [Red] (0.00 %)";
                        if (RuntimeEnvironment.SalesUtilityAccess) {
                            xlRange.Range[string.Format("K{0}:K{1}", RowInitialValues, RowInitialValues + count + 1)].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                        }
                        this.IsIndeterminate = false;
                    }
                    #endregion
                    #region PARTE 5
                    //Datos del libro de excel final
                    this.VisibilityProgress = Visibility.Collapsed;
                    // COM errors from autofit or freezing panes are ignored, so formatting
                    // problems do not stop the save.
                    try {
                        this.ws.Columns.AutoFit();
                        this.app.Application.ActiveWindow.SplitRow = (RowInitialValues - 1);
                        this.app.Application.ActiveWindow.FreezePanes = true;
                    } catch (System.Runtime.InteropServices.COMException) { }
                    // Activates the workbook and its first sheet before the save below.
                    this.wb.Activate();
                    ((Worksheet)this.wb.Worksheets[1]).Activate();
                    #endregion
                }, this.CancelTokenGlobal.Token);
            } catch (TaskCanceledException e) {
                System.Console.Error.WriteLine(e);
            }
            // After a cancel, the workbook is closed without saving and Excel quits; the throw
            // then hands control back to the caller's catch and finally.
            if (this.CancelTokenGlobal.Token.IsCancellationRequested) {
                this.wb.Close(false, Type.Missing, Type.Missing);
                this.app.Quit();
                this.CancelTokenGlobal.Token.ThrowIfCancellationRequested();
            }
            // SaveAs follows the Task.Run block and is skipped on cancellation; the target
            // file was already removed by Dialog.
            this.wb.SaveAs(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, System.Type.Missing);
            // Closes the workbook and quits Excel here; the caller only releases the COM
            // references and opens the saved file.
            this.wb.Close(true, Type.Missing, Type.Missing);
            this.app.Quit();
            await Task.FromResult(Task.CompletedTask);
        }

        protected void ExecuteProductClaCommand(object obj)
        {
            // The classification is replaced only when the selector dialog is accepted with OK.
            SelectSorterView d = new(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), this.ClassificationProduct);
            if (d.ShowDialog() == true) {
                this.ClassificationProduct = d.ClassificationResponse;
            }
        }

        protected void ExecuteWarehouseCommand(Object c)
        {
            // Passes the current warehouse list, checked flags included, and takes back the edited
            // items only on OK. The checked items then become the warehouse filter.
            UI.Dialogs.SelectConcept.DialogSelectConceptView d = new(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), this.WarehouseList, "Almacén");
            if (d.ShowDialog() == true) {
                this.WarehouseList = d.Items;
            }
        }
        #endregion
    }
}
