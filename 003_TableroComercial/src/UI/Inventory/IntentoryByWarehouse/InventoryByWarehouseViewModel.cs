/*
 * Builds the inventory-by-warehouse workbook from the ranges, options and unit chosen on screen.
 * The constructor sets the default options, and LoadAsync fills the units and the classification
 * sorter; CanExeReport keeps the command off until the required selections are made.
 * ExecuteReportCommandAsync settles the search selections, checks the ranges, asks for the file,
 * queries StoreRepository with the filter from GetFilter and hands the rows to GenerateExcel.
 * GenerateExcel keeps the Excel objects in the inherited app, wb and ws fields, which the
 * command's finally block releases and clears. Each run gets its own CancellationTokenSource,
 * whose token stops the row loop and the save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Inventory.InventoryReport;
using Marshal = System.Runtime.InteropServices.Marshal;
using Window = System.Windows.Window;

namespace Tablero_Comercial.UI.Inventory.IntentoryByWarehouse
{
    /// <summary>
    /// Inventory by warehouse report: for the products and warehouses of the ranges, the opening
    /// stock, entries, exits and stock of each product in each warehouse in the unit chosen,
    /// valued at the cost chosen, to an Excel workbook.
    /// </summary>
    internal class InventoryByWarehouseViewModel : ProductViewModelBase
    {
        #region Fields
        /// <summary>
        /// Row of the first product; the column titles go on the row above it.
        /// </summary>
        private const int RowInitialValues = 8;

        /// <summary>
        /// _UnitTypeItem backs UnitTypeItem, whose setter also notifies IsEnabledUnit; _UnitList is
        /// filled by LoadAsync.
        /// </summary>
        private ItemSimpleComboBox _UnitTypeItem;
        private List<Search> _UnitList;
        #endregion

        #region Properties
        public List<ProductPrint> ProductPrintList { get; } = new List<ProductPrint>
        {
            new ProductPrint { ModePrintProduct = ModePrintProduct.All, Description = "Todos" },
            new ProductPrint { ModePrintProduct = ModePrintProduct.OnlyWithMovements, Description = "Solo con movimientos" },
            new ProductPrint { ModePrintProduct = ModePrintProduct.OnlyWithStock, Description = "Solo con existencias" },
            new ProductPrint { ModePrintProduct = ModePrintProduct.WithMovementsOrStock, Description = "Con Movimientos o existencias" }
        };

        /// <summary>
        /// Cost the stock is valued at; its position is the CostoBy of the query.
        /// </summary>
        public List<ProductCost> ProductCostList { get; } = new List<ProductCost>
        {
            new ProductCost { ModeCostProduct = ModeCostProduct.Defined_By_Product, Description = "Definido en el producto" },
            new ProductCost { ModeCostProduct = ModeCostProduct.Average_Global, Description = "Costo promedio global" },
            new ProductCost { ModeCostProduct = ModeCostProduct.Average_Warehouse, Description = "Costo promedio por almacén" },
            new ProductCost { ModeCostProduct = ModeCostProduct.Last_Cost_Global, Description = "Último costo global" },
            new ProductCost { ModeCostProduct = ModeCostProduct.Last_Cost_Warehouse, Description = "Último costo por almacén" }
        };

        /// <summary>
        /// Starts as the first cost, Definido en el producto; its description is also part of the
        /// report title.
        /// </summary>
        public ProductCost ProductCostItem { get; set; }

        /// <summary>
        /// Unit the quantities are shown in; its ID is the TypeUnit of the query, and 2 takes the
        /// unit chosen in UnitList.
        /// </summary>
        public List<ItemSimpleComboBox> UnitTypeList { get; } = new List<ItemSimpleComboBox>
        {
            new ItemSimpleComboBox { ID = 0, Description = "Unidad base" },
            new ItemSimpleComboBox { ID = 1, Description = "Unidad no convertible" },
            new ItemSimpleComboBox { ID = 2, Description = "Unidad específica" },
            new ItemSimpleComboBox { ID = 3, Description = "Unidad de compra" },
            new ItemSimpleComboBox { ID = 4, Description = "Unidad de venta" }
        };

        public ItemSimpleComboBox UnitTypeItem
        {
            get => _UnitTypeItem;
            set
            {
                _UnitTypeItem = value;
                OnPropertyChanged(nameof(UnitTypeItem));
                OnPropertyChanged(nameof(IsEnabledUnit));
            }
        }

        /// <summary>
        /// Only the specific unit, ID 2, enables the unit combo and makes UnitItem required in
        /// CanExeReport and used in GetFilter.
        /// </summary>
        public bool IsEnabledUnit => UnitTypeItem?.ID == 2;

        public List<Search> UnitList
        {
            get => _UnitList;
            set
            {
                _UnitList = value;
                OnPropertyChanged(nameof(UnitList));
            }
        }

        /// <summary>
        /// Used only while IsEnabledUnit is true; otherwise GetFilter sends 0 as the unit.
        /// </summary>
        public Search UnitItem { get; set; }

        /// <summary>
        /// Range pickers for products and warehouses: their initial and final codes gate the
        /// command and form the filter, and the warehouse picker receives the user level.
        /// </summary>
        public SearchAproximationViewModel SearchAproxProductContext { get; } = new SearchAproximationViewModel(new ProductRepository(), null, TypoProduc.Product);
        public SearchAproximationViewModel SearchAproxStoreContext { get; } = new SearchAproximationViewModel(new StoreRepository(), null, RuntimeEnvironment.LevelUser);
        #endregion

        #region Constructor
        public InventoryByWarehouseViewModel(Window WinTeam)
        {
            this.WinTeam = WinTeam;
            ExeReportCommand = new ViewModelCommand(ExecuteReportCommandAsync, CanExeReport);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);

            // The defaults are all products printed, the cost defined by the product and the base
            // unit, so the specific-unit combo starts disabled.
            ProductPrintItem = ProductPrintList[0];
            ProductCostItem = ProductCostList[0];
            UnitTypeItem = UnitTypeList[0];
            // Starting with All checked lets the product-state test of CanExeReport pass from the
            // start.
            IsChecked_ProductState_All = true;

            // LoadAsync is async void, so the constructor returns before the units and
            // classifications arrive.
            LoadAsync();
        }

        protected override async void LoadAsync()
        {
            // The units feed the specific-unit combo; the classification is awaited before the
            // sorter is built from ClassificationProduct.
            UnitList = await new UnitsMeasureWeightRepository().GetUnits();
            await InitialicedClassificationProducto();

            SelectedViewModel = new ContentSorterViewModel(ClassificationProduct);
        }
        #endregion

        #region Commands
        /// <summary>
        /// The XOR of the three checks is true when one or all three are set and false when exactly
        /// two are. Each ?.Length &gt; 0 test is false for a missing selection or code as well as
        /// for an empty code.
        /// </summary>
        protected override bool CanExeReport(object param)
        {
            // Excel permission, one product state, the four range codes, a unit when the specific
            // unit is chosen, and no run in progress.
            return Authorization.A_InventoryReportByWarehouse?.Access == true
                && Authorization.A_InventoryReportByWarehouse?.Excel == true
                && (IsChecked_ProductState_ActiveProduct ^ IsChecked_ProductState_All ^ IsChecked_ProductState_InactiveProduct)
                && SearchAproxProductContext?.SearchSelectInitial?.Code?.Length > 0
                && SearchAproxProductContext?.SearchSelectFinal?.Code?.Length > 0
                && SearchAproxStoreContext?.SearchSelectInitial?.Code?.Length > 0
                && SearchAproxStoreContext?.SearchSelectFinal?.Code?.Length > 0
                && (!IsEnabledUnit || UnitItem != null)
                && !ExecutingReport;
        }

        protected override async void ExecuteReportCommandAsync(object obj)
        {
            // A fresh CancellationTokenSource per run means a cancellation of an earlier run does
            // not stop this one.
            ExecutingReport = true;
            CancelTokenGlobal = new CancellationTokenSource();
            IsCancelVisibility = Visibility.Visible;

            // Both pickers are awaited before their codes are read by the range checks and by the
            // filter.
            await SearchAproxProductContext.ValidateOrReplaceWithValidElement();
            await SearchAproxStoreContext.ValidateOrReplaceWithValidElement();

            // The checks short-circuit, so the save dialog opens only when the dates and both code
            // ranges pass; a null path skips straight to the reset below.
            string path = IsValidRangeDate(InitialDate, FinalDate)
                && IsValidRangeCode(SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, "Productos")
                && IsValidRangeCode(SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code, "Almacenes")
                ? AskPath() : null;

            if (path != null)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    VisibilityProgress = Visibility.Visible;
                    IsIndeterminate = true;
                    DescriptionLabelProgress = "Consultando Base de Datos";

                    // The filter serves both the query and the unit choice: TypeUnit 1 makes
                    // GenerateExcel use the non convertible quantities.
                    var filter = GetFilter();
                    var inventory = await StoreRepository.GetWarehouseInventory(filter, CancelTokenGlobal.Token, RuntimeEnvironment.LevelUser);

                    await GenerateExcel(path, inventory, filter.TypeUnit == 1);
                    // A cancelled run saves nothing, so the file is opened only when the run was
                    // not cancelled.
                    if (!CancelTokenGlobal.Token.IsCancellationRequested)
                    { Process.Start(path); }
                }
                catch (Exception ex)
                {
                    Configuracion.GuardarError("InventoryByWarehouseViewModel.ExecuteReportCommand\tErrorMessage:" + ex.Message);
                    MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo \n" + ex.Message, "Error en generación de excel");
                    // Excel may already be running when the failure happens, so it is told to quit
                    // here; the finally block then releases the COM references.
                    app?.Quit();
                }
                finally
                {
                    // Only GenerateExcel sets app, so a failure in the query leaves it null and
                    // nothing is released; the fields are cleared after each run so the next run
                    // creates new objects.
                    if (app != null)
                    {
                        Marshal.ReleaseComObject(wb);
                        Marshal.ReleaseComObject(app);
                    }
                    (ws, wb, app) = (null, null, null);
                }
            }

            // This reset runs on every path, including when no file was chosen, and the requery
            // re-enables the command.
            DescriptionLabelProgress = "";
            Mouse.OverrideCursor = null;
            IsCancelVisibility = Visibility.Collapsed;
            VisibilityProgress = Visibility.Collapsed;
            ExecutingReport = false;
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Excel
        /// <summary>
        /// File the report goes to, in the reports folder of the company; null when the dialog is
        /// cancelled or the file is open elsewhere. An existing file is deleted so it can be saved.
        /// </summary>
        private string AskPath()
        {
            // CreateDirectory does nothing when the folder already exists.
            string folder = Settings.Default.CompanyRoute + @"\Reportes Tablero";
            Directory.CreateDirectory(folder);

            // The default name carries both dates with hyphens, since file names cannot hold
            // slashes.
            var dialogSave = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = folder,
                DefaultExt = ".xlsx",
                Filter = "Libros de Excel (.xlsx)|*.xlsx",
                FileName = $"Inventario-Almacen_{InitialDate:dd-MM-yyyy}_{FinalDate:dd-MM-yyyy}"
            };

            if (dialogSave.ShowDialog() != true)
            { return null; }

            // An existing file is deleted only when ArchivoAbierto does not report it open, so the
            // later SaveAs finds no file at that path.
            if (File.Exists(dialogSave.FileName))
            {
                if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                {
                    MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return null;
                }
                File.Delete(dialogSave.FileName);
            }

            return dialogSave.FileName;
        }

        /// <summary>
        /// Ranges, period, classification, product state (0 active, 1 inactive, 2 all), unit and
        /// cost of the query.
        /// </summary>
        private FilterWarehouseInventory GetFilter() => new FilterWarehouseInventory
        {
            InitialDate = InitialDate,
            FinalDate = FinalDate,
            InitialCode = SearchAproxProductContext.SearchSelectInitial.Code.Trim(),
            FinalCode = SearchAproxProductContext.SearchSelectFinal.Code.Trim(),
            InitialWareHouse = SearchAproxStoreContext.SearchSelectInitial.Code.Trim(),
            FinalWareHouse = SearchAproxStoreContext.SearchSelectFinal.Code.Trim(),
            ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true),
            StatusProduct = IsChecked_ProductState_ActiveProduct ? 0 : IsChecked_ProductState_InactiveProduct ? 1 : 2,
            TypeUnit = UnitTypeItem.ID,
            IdUnit = IsEnabledUnit ? UnitItem.Id : 0,
            CostoBy = (int)ProductCostItem.ModeCostProduct
        };

        /// <summary>
        /// Whether the print mode keeps the row: every row, rows with entries or exits, rows with
        /// stock, or either.
        /// </summary>
        private bool IsPrinted(WarehouseInventory row)
        {
            // Movement and stock are tested on the base quantities Units, Income and Outputs,
            // whatever unit the sheet shows. Take 10 units, no entries and 10 exits: the row has
            // movements but a stock of 0, so OnlyWithStock drops it and WithMovementsOrStock keeps
            // it.
            bool withMovements = row.Income != 0 || row.Outputs != 0;
            bool withStock = row.Units + row.Income - row.Outputs > 0;
            switch (ProductPrintItem.ModePrintProduct)
            {
                case ModePrintProduct.OnlyWithMovements: return withMovements;
                case ModePrintProduct.OnlyWithStock: return withStock;
                case ModePrintProduct.WithMovementsOrStock: return withMovements || withStock;
                default: return true;
            }
        }

        /// <summary>
        /// One row per product and warehouse kept by the print mode: quantities in the unit of the
        /// query (the non convertible ones, or the base ones times the conversion factor), the
        /// stock as a formula, the cost of one unit in that unit and the amount of the stock, with
        /// a total row.
        /// </summary>
        private async Task GenerateExcel(string path, List<WarehouseInventory> inventory, bool isNonConvertible)
        {
            // The Excel objects go into the inherited fields instead of locals so the caller's
            // catch and finally blocks can quit Excel and release them.
            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add(Type.Missing);
            ws = wb.Worksheets[1];

            // The sheet is built off the UI thread. If the token is already cancelled, the task
            // does not start and awaiting it throws, which the caller's catch handles.
            await Task.Run(() =>
            {
                DescriptionLabelProgress = "Generando Excel";
                Headers.HeaderExportWorksheetBy(new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = $"Reporte de Inventario por Almacén ({ProductCostItem.Description})",
                    DescriptionLabel1 = $"Del {InitialDate:dd/MM/yyyy} Al {FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Del Producto: {SearchAproxProductContext.SearchSelectInitial.Code} Al: {SearchAproxProductContext.SearchSelectFinal.Code}   Del Almacén: {SearchAproxStoreContext.SearchSelectInitial.Code} Al: {SearchAproxStoreContext.SearchSelectFinal.Code}"
                });

                object[] titles = { "Almacén", "Nombre (Almacén)", "Código", "Producto", "Unidad", "Inventario Inicial", "Entradas", "Salidas", "Existencia", "Costo", "Importe" };
                // The column titles go on row 7, right above the first product row.
                Headers.HeaderColumnsWorksheetBy(new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = titles,
                    Row = RowInitialValues - 1,
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                });

                // Rows that the print mode drops never enter the array, so the written rows stay
                // contiguous from row 8.
                var rows = inventory.Where(IsPrinted).ToList();
                object[,] values = new object[rows.Count, titles.Length];
                // A cancellation ends the loop early, and the rows not yet reached stay null in
                // the array.
                for (int i = 0; i < rows.Count && !CancelTokenGlobal.Token.IsCancellationRequested; i++)
                {
                    var row = rows[i];
                    int excelRow = RowInitialValues + i;
                    // A factor of 0 counts as 1, and so does the non convertible mode. Take 24
                    // base units, a factor of 0.5 and a unit cost of 10: the sheet shows 12 units
                    // at 20, so the amount stays 240.
                    double factor = isNonConvertible || row.ConversionFactor == 0 ? 1 : row.ConversionFactor;
                    values[i, 0] = UtilitiesForExcel.NormaliceTextCodesForExcel(row.CodeWareHouse);
                    values[i, 1] = row.NameWareHouse;
                    values[i, 2] = UtilitiesForExcel.NormaliceTextCodesForExcel(row.CodeProduct);
                    values[i, 3] = row.NameProduct;
                    values[i, 4] = row.Deployment;
                    values[i, 5] = (isNonConvertible ? row.NCUnit : row.Units) * factor;
                    values[i, 6] = (isNonConvertible ? row.NCIncome : row.Income) * factor;
                    values[i, 7] = (isNonConvertible ? row.NCOutputs : row.Outputs) * factor;
                    // Stock and amount are formulas that follow edits in the sheet: the first
                    // product row, 8, gets =F8+G8-H8 and =I8*J8.
                    values[i, 8] = $"=F{excelRow}+G{excelRow}-H{excelRow}";
                    values[i, 9] = row.PrintingCost / factor;
                    values[i, 10] = $"=I{excelRow}*J{excelRow}";
                }

                // With no rows kept, nothing is written and no total row is added.
                if (rows.Count > 0)
                {
                    // For 3 kept rows, lastRow is 10 and the totals go on row 11 as =SUM(F8:F10)
                    // and so on for each column.
                    int lastRow = RowInitialValues + rows.Count - 1;
                    ws.Range[$"A{RowInitialValues}:K{lastRow}"].Value = values;
                    ws.Range[$"A{RowInitialValues}:K{lastRow}"].Borders.LineStyle = XlLineStyle.xlContinuous;

                    // Totals one row below the last product.
                    ws.Range[$"E{lastRow + 1}"].Value = "Total";
                    // Totals cover the quantities, the stock and the amount; the unit cost column
                    // J gets none.
                    foreach (var column in new[] { "F", "G", "H", "I", "K" })
                    { ws.Range[$"{column}{lastRow + 1}"].Formula = $"=SUM({column}{RowInitialValues}:{column}{lastRow})"; }
                    ws.Range[$"E{lastRow + 1}:K{lastRow + 1}"].Font.Bold = true;

                    // The number formats include the total row: quantities show negatives red in
                    // parentheses, and cost and amount are formatted as currency.
                    ws.Range[$"F{RowInitialValues}:I{lastRow + 1}"].NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                    ws.Range[$"J{RowInitialValues}:K{lastRow + 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                }

                try
                {
                    // The layout steps sit in their own try, so a failure there is ignored and
                    // does not stop the save.
                    ws.Columns.AutoFit();
                    ws.Activate();
                    // Splitting at row 7 freezes the report header and the column titles above the
                    // data.
                    app.ActiveWindow.SplitRow = RowInitialValues - 1;
                    app.ActiveWindow.FreezePanes = true;
                }
                catch (Exception)
                {
                }
            }, CancelTokenGlobal.Token);

            // A cancelled run closes the workbook without saving.
            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            { wb.SaveAs(path); }
            // The workbook closes without a save prompt in both cases and Excel quits; the caller
            // then releases the COM objects.
            wb.Close(false);
            app.Quit();
        }
        #endregion
    }
}
