/*
 * A WPF view model for an inventory report that is exported to an Excel workbook through Office
 * Interop. The constructor wires the commands, sets the default options and starts loading the
 * product classification. CanExeReport gates the report command. ExecuteReportCommandAsync copies
 * the current options, validates the ranges and asks for a target file, then calls GenerateExcel.
 * GenerateExcel creates the Excel application and workbook in the shared fields app and wb,
 * fetches rows from ProductRepository, builds the sheets, saves and quits. The command's finally
 * block releases both COM objects afterwards, so GenerateExcel must run first.
 */
using Tablero_Comercial.Domain.Factories;
using Tablero_Comercial.Entities.Domain;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Button = System.Windows.Controls.Button;
using Window = System.Windows.Window;
using Marshal = System.Runtime.InteropServices.Marshal;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.Data.BdHelpers;
using Tablero_Comercial.Properties;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter;
using Tablero_Comercial.Entities.Reports;
using Tablero_Comercial.Entities.Reports.Auxiliars;
using Task = System.Threading.Tasks.Task;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    internal partial class InventoryReportViewModel : ProductViewModelBase
    {
        /// <summary>
        /// Print-mode choices, each pairing a ModePrintProduct value with its label; the
        /// constructor selects the first entry (All) as the default.
        /// </summary>
        List<ProductPrint> _ProductPrintList = new List<ProductPrint>
                {
                    new ProductPrint{ ModePrintProduct = ModePrintProduct.All,                  Description = "Todos"},
                    new ProductPrint{ ModePrintProduct = ModePrintProduct.OnlyWithMovements,    Description = "Solo con movimientos"},
                    new ProductPrint{ ModePrintProduct = ModePrintProduct.OnlyWithStock,        Description = "Solo con existencias"},
                    new ProductPrint{ ModePrintProduct = ModePrintProduct.WithMovementsOrStock, Description = "Con Movimientos o existencias"}
                };
        /// <summary>
        /// The setter raises change notification, so a bound selector refreshes when the whole list
        /// is replaced.
        /// </summary>
        public List<ProductPrint> ProductPrintList
        {
            get => _ProductPrintList; set
            {
                _ProductPrintList = value;
                OnPropertyChanged(nameof(ProductPrintList));
            }
        }

        /// <summary>
        /// Initial value only; the constructor replaces it with ProductPrintList.FirstOrDefault(),
        /// which carries the same mode.
        /// </summary>
        ProductPrint _ProductPrintItem = new ProductPrint { ModePrintProduct = ModePrintProduct.All, Description = "Todos" };
        /// <summary>
        /// ExecuteReportCommandAsync copies the mode and description of this item when it starts,
        /// so changing the selection during a run does not affect that run.
        /// </summary>
        public override ProductPrint ProductPrintItem
        {
            get => _ProductPrintItem; set
            {
                _ProductPrintItem = value;
                OnPropertyChanged(nameof(ProductPrintItem));
            }
        }

        /// <summary>
        /// Store-range search context; CanExeReport requires both its initial and final selections
        /// to have a non-empty code.
        /// </summary>
        SearchAproximationViewModel _searchAproxStoreContext = new SearchAproximationViewModel(new StoreRepository(), null, RuntimeEnvironment.LevelUser);
        public SearchAproximationViewModel SearchAproxStoreContext
        {
            get => _searchAproxStoreContext; set
            {
                _searchAproxStoreContext = value;
                OnPropertyChanged(nameof(SearchAproxStoreContext));
            }
        }

        /// <summary>
        /// Product-range search context, created with TypoProduc.Product; its initial and final
        /// codes bound the product filter sent to the repository.
        /// </summary>
        SearchAproximationViewModel _searchAproxProductContext = new SearchAproximationViewModel(new ProductRepository(), null, TypoProduc.Product);
        public SearchAproximationViewModel SearchAproxProductContext
        {
            get => _searchAproxProductContext; set
            {
                _searchAproxProductContext = value;
                OnPropertyChanged(nameof(SearchAproxProductContext));
            }
        }

        /// <summary>
        /// Runs as async void and is called from the constructor without being awaited, so the
        /// sorter view model is only set after the classification has loaded, some time after
        /// construction returns.
        /// </summary>
        protected override async void LoadAsync()
        {
            await InitialicedClassificationProducto();

            SelectedViewModel = new ContentSorterViewModel(ClassificationProduct);
        }

        /// <summary>
        /// Restores the default radio-button state: global inventory with all product states.
        /// </summary>
        public void ResetValuesRB()
        {
            IsChecked_InventoryType_Global = true;
            IsChecked_ProductState_All = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so commands and defaults exist before
        /// WinTeam is stored.
        /// </summary>
        public InventoryReportViewModel(Window WinTeam) :
            this()
        { this.WinTeam = WinTeam; }

        public InventoryReportViewModel()
        {
            // WPF re-evaluates CanExeReport and CanCancel when requery is suggested, which is why
            // every exit path of the report calls CommandManager.InvalidateRequerySuggested.
            ExeReportCommand = new ViewModelCommand(ExecuteReportCommandAsync, CanExeReport);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);

            ProductPrintItem = ProductPrintList.FirstOrDefault();
            IsChecked_InventoryType_Global = true;//active
            IsChecked_ProductState_All = true;//active
            ExecutingReport = false;//Desactived

            // Fire-and-forget: the constructor returns before the classification and the sorter
            // are ready.
            LoadAsync();
        }

        /// <summary>
        /// True only when the user has access and Excel permission for the inventory report, the
        /// two inventory-type flags differ, the XOR of the three product-state flags holds (with
        /// one radio button set, e.g. true ^ false ^ false = true), all four range codes are
        /// non-empty and no report is running.
        /// </summary>
        protected override bool CanExeReport(object param)
        {
            if (Authorization.A_InventoryReport?.Access == true)
            {
                // A null code makes `?.Length > 0` compare null with 0, which is false, so a
                // missing selection disables the command.
                if (Authorization.A_InventoryReport?.Excel == true
                    && (IsChecked_InventoryType_Global != IsChecked_InventoryType_Store)
                    && (IsChecked_ProductState_ActiveProduct ^ IsChecked_ProductState_All ^ IsChecked_ProductState_InactiveProduct)
                    && SearchAproxProductContext?.SearchSelectInitial?.Code?.Length > 0
                    && SearchAproxProductContext?.SearchSelectFinal?.Code?.Length > 0
                    && SearchAproxStoreContext?.SearchSelectInitial?.Code?.Length > 0
                    && SearchAproxStoreContext?.SearchSelectFinal?.Code?.Length > 0
                    && !ExecutingReport)
                { return true; }
            }

            // Reached when access or any of the conditions above fails.
            return false;
        }

        /// <summary>
        /// Runs on the UI thread: snapshot options, validate, choose the file, generate the
        /// workbook, open it, then restore the UI on every path that returns.
        /// </summary>
        protected override async void ExecuteReportCommandAsync(object obj)
        {
            ExecutingReport = true;
            // Locals shadow the properties, so the rest of this method and GenerateExcel use the
            // values as they were at click time.
            bool IsChecked_InventoryType_Global = this.IsChecked_InventoryType_Global;
            bool IsChecked_ProductState_All = this.IsChecked_ProductState_All;
            bool IsChecked_ProductState_ActiveProduct = this.IsChecked_ProductState_ActiveProduct;
            bool IsChecked_ProductState_InactiveProduct = this.IsChecked_ProductState_InactiveProduct;
            bool IsChecked_InventoryType_Store = this.IsChecked_InventoryType_Store;
            // A copy of the selected print item rather than a reference to it.
            ProductPrint ProductPrintItem = new ProductPrint { ModePrintProduct = this.ProductPrintItem.ModePrintProduct, Description = this.ProductPrintItem.Description };
            // A fresh token source per run; GenerateExcel and the catch block check it to tell
            // cancellation from failure.
            CancelTokenGlobal = new CancellationTokenSource();

            // The command parameter is expected to be the button that raised it; it stays disabled
            // for the length of the run.
            var BtnReportOption = obj as Button;

            IsCancelVisibility = Visibility.Visible;
            BtnReportOption.IsEnabled = false;

            // Both search contexts are validated first, so the codes read below belong to valid
            // elements.
            await SearchAproxProductContext.ValidateOrReplaceWithValidElement();
            await SearchAproxStoreContext.ValidateOrReplaceWithValidElement();

            // On an invalid date or code range the UI is restored and the method returns before
            // any folder, dialog or Excel work.
            if (!IsValidRangeDate(InitialDate, FinalDate)
                || !IsValidRangeCode(SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, "Productos")
                || !IsValidRangeCode(SearchAproxStoreContext.SearchSelectInitial.Code, SearchAproxStoreContext.SearchSelectFinal.Code, "Almacenes"))
            {
                // Undo the running state set above.
                BtnReportOption.IsEnabled = true;
                IsCancelVisibility = Visibility.Collapsed;
                ExecutingReport = false;
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            // Default folder for the save dialog, under the company route; it is created if it
            // does not exist.
            string path_save = Settings.Default.CompanyRoute + @"\Reportes Tablero";
            if (!Directory.Exists(path_save))
            { Directory.CreateDirectory(path_save); }

            // Stays empty if no inventory-type or product-state branch below matches.
            string NameDocument = string.Empty;

            // The name part comes from type and state, e.g. Store with Active gives
            // "Almacen_Productos-Activos".
            if (IsChecked_InventoryType_Global)
            {
                if (IsChecked_ProductState_All)
                { NameDocument = "Global_Productos-Todos"; }
                else if (IsChecked_ProductState_ActiveProduct)
                { NameDocument = "Global_Productos-Activos"; }
                else if (IsChecked_ProductState_InactiveProduct)
                { NameDocument = "Global_Productos-Inactivos"; }
            }
            else if (IsChecked_InventoryType_Store)
            {
                if (IsChecked_ProductState_All)
                { NameDocument = "Almacen_Productos-Todos"; }
                else if (IsChecked_ProductState_ActiveProduct)
                { NameDocument = "Almacen_Productos-Activos"; }
                else if (IsChecked_ProductState_InactiveProduct)
                { NameDocument = "Almacen_Productos-Inactivos"; }
            }

            Microsoft.Win32.FileDialog dialogSave = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = path_save,
                DefaultExt = ".xlsx",
                Filter = "Libros de Excel (.xlsx)|*.xlsx",
                FileName = $"Inventario-Actual_{NameDocument}_{InitialDate:dd-MM-yyyy}_{FinalDate:dd-MM-yyyy}"
            };

            // A cancelled or closed dialog skips generation and falls through to the common UI
            // restore at the end.
            bool? result = dialogSave.ShowDialog();
            if (result == true)
            {
                // An existing target must be replaced; when ArchivoAbierto reports it open, the
                // user is warned and the run ends without touching the file.
                if (File.Exists(dialogSave.FileName))
                {
                    if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                    {
                        MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Warning);

                        // Restore the UI before returning.
                        BtnReportOption.IsEnabled = true;
                        IsCancelVisibility = Visibility.Collapsed;
                        ExecutingReport = true;
                        ExecutingReport = false;
                        CommandManager.InvalidateRequerySuggested();//refresh

                        return;
                    }
                    //Delete file if exists, for avoid save locate
                    File.Delete(dialogSave.FileName);
                }

                // Any exception from generation or from opening the file is handled below.
                try
                {
                    // GenerateExcel assigns the app and wb fields that the finally block releases.
                    await GenerateExcel(dialogSave.FileName, IsChecked_InventoryType_Global, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, IsChecked_InventoryType_Store, ProductPrintItem);
                    //Open Document
                    Process.Start(dialogSave.FileName);
                }
                catch (Exception ex)
                {
                    // The raw message is always shown; the logging, second message and Excel quit
                    // follow only when the run was not cancelled.
                    MessageBox.Show(ex.Message);

                    // With cancellation requested, the exception is taken as the result of the
                    // cancel and only the first message is shown.
                    if (!CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        Configuracion.GuardarError("RalraRa: InventoryReportViewModel.ExecuteReportCommand\tErrorMessage:" + ex.Message);
                        MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo \n" + ex.Message, "Error en generación de excel");
                        app.Quit();
                    }
                }
                finally
                {
                    //Eliminando contexto de hojas,libros,etc
                    Marshal.ReleaseComObject(wb);
                    // The fields are cleared after release so the next run starts with new COM
                    // objects.
                    wb = null;
                    Marshal.ReleaseComObject(app);
                    app = null;
                }
            }

            // Common exit for success, a cancelled save dialog and handled failures: re-enable the
            // button, clear progress text, cursor and visibility, and refresh the command state.
            BtnReportOption.IsEnabled = true;
            DescriptionLabelProgress = "";
            Mouse.OverrideCursor = null;
            IsCancelVisibility = Visibility.Collapsed;
            VisibilityProgress = Visibility.Collapsed;
            ExecutingReport = false;
            CommandManager.InvalidateRequerySuggested();//refresh
        }

        #region Excel

        /// <summary>
        /// Creates Excel without alerts, builds a filter from the snapshotted options, loads the
        /// global or per-warehouse rows, builds the sheets and saves unless cancelled. Excel is
        /// closed and quit on both paths, and the process is killed only when not cancelled.
        /// </summary>
        private async Task GenerateExcel(string path, bool IsChecked_InventoryType_Global, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, bool IsChecked_InventoryType_Store, ProductPrint ProductPrintItem)
        {
            // The workbook the report methods write into.
            app = new Microsoft.Office.Interop.Excel.Application { DisplayAlerts = false };
            // Worksheets[1] of this workbook becomes the template that the store report copies for
            // each product.
            wb = app.Workbooks.Add(Type.Missing);

            List<ProductInventory> ListProductInventory = new List<ProductInventory>();
            // Codes are trimmed before filtering; the date range comes from InitialDate and
            // FinalDate and the classification from the sorter's selected id.
            FilterReport Filter = new FilterReport
            {
                Actives = IsChecked_ProductState_ActiveProduct,
                AllProducts = IsChecked_ProductState_All,
                Inactives = IsChecked_ProductState_InactiveProduct,
                DateEnd = FinalDate,
                DateStart = InitialDate,
                ProductCodeEnd = SearchAproxProductContext.SearchSelectFinal.Code.Trim(),
                ProductCodeStart = SearchAproxProductContext.SearchSelectInitial.Code.Trim(),
                StoreCodeStart = SearchAproxStoreContext.SearchSelectInitial.Code.Trim(),
                StoreCodeEnd = SearchAproxStoreContext.SearchSelectFinal.Code.Trim(),
                ModePrintProduct = ProductPrintItem.ModePrintProduct,
                ClassificationId = ClassificationProduct.SelectedId
            };


            // Exactly one branch runs; 10 is the first data row passed to the report builders.
            if (IsChecked_InventoryType_Global)
            {
                // The repository query runs on the thread pool and is awaited, so the list is
                // assigned before the report method reads it.
                await Task.Run(async () =>
                {
                    ListProductInventory = await ProductRepository.GetInventoryReport(Filter, CancelTokenGlobal.Token);
                });

                await GenerateReportGlobalAsync(ListProductInventory, 10, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, ProductPrintItem);

                // The rows are no longer needed once the sheets hold the data.
                ListProductInventory.Clear();
            }
            else if (IsChecked_InventoryType_Store)
            {
                await Task.Run(async () =>
                {
                    ListProductInventory = await ProductRepository.GetInventoryReportByWarehouse(Filter, CancelTokenGlobal.Token);
                });

                await GenerateReportStoreAsync(ListProductInventory, 10, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, ProductPrintItem);

                ListProductInventory.Clear();
            }

            // Activation is done on the thread pool before saving.
            await Task.Run(async () => { app.ActiveWindow.Activate(); });

            // On cancellation the workbook is not saved, but it is still closed and Excel quit
            // below.
            if (!CancelTokenGlobal.Token.IsCancellationRequested)
            {
                wb.SaveAs(path);
            }

            // DisplayAlerts was set to false at creation, so closing an unsaved workbook does not
            // prompt.
            wb.Close();
            app.Quit();

            //Matar procesos 
            try
            {
                // The forced kill is skipped after cancellation.
                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    Support.KillProcess("EXCEL", app);
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged and shown, not rethrown, so the caller still goes on to
                // open the saved file.
                Configuracion.GuardarError("RalraRa: InventoryReportViewModel.ExecuteReportCommand\tErrorMessage:" + ex.Message);
                MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo");
            }
        }

        /// <summary>
        /// Per-warehouse report: header template, one copied sheet per product, settings that
        /// decide the optional columns, per-product filling, a bulk data write, totals and formats,
        /// and finally removal of unneeded columns. The column indexes kept in each
        /// WorksheetProperties are one-based and are adjusted after every deletion.
        /// </summary>
        private async Task GenerateReportStoreAsync(List<ProductInventory> ListProductInventory, int RowInitialValues, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, ProductPrint ProductPrintItem)
        {
            //Titles by column
            List<HeaderPropertyBase> HeaderReportRowList = ExcelReportFactory.CreateHeaderPropertyList<WSProdInvStoreAux>();

            // IndexOf is zero-based and Excel columns are one-based, so a header at index 7 is
            // column 8 (H); Single throws if the alias is absent or repeated.
            int columnInvIniUnit = HeaderReportRowList.IndexOf(HeaderReportRowList.Single(X => X.AliasName == nameof(WSProdInvStoreAux.InitialStock))) + 1;
            int columnInvIniImport = HeaderReportRowList.IndexOf(HeaderReportRowList.Single(X => X.AliasName == nameof(WSProdInvStoreAux.InitialImport))) + 1;

            // The first sheet gets the headers of the report and is the template every product
            // sheet is copied from; only products with a warehouse row that the print mode keeps
            // get a sheet.
            this.RowInitialValues = RowInitialValues;
            // The headers are configured on sheet 1, which every product sheet is later copied
            // from.
            WorksheetProperties WSpTemplate = await wsConfigHeaderAsync(new WorksheetProperties(), wb.Worksheets[1]);
            // Codes with at least one row where TypeMovement is 1 and Filtro passes; any other
            // product gets no sheet.
            HashSet<string> PrintableProducts = ListProductInventory.Where(x => x.TypeMovement == 1 && Filtro(x)).Select(x => x.LargeCode).ToHashSet();

            List<WorksheetProperties> WSpList = new List<WorksheetProperties>();

            // Walks the rows and creates a sheet on the first row of each product that survives
            // the print-mode filter.
            for (int i = 0; i < ListProductInventory.Count; i++)
            {
                var item = ListProductInventory[i];

                // OnlyWithMovements skips rows with a null TypeMovement, OnlyWithStock skips
                // Existence <= 0 (zero included), and WithMovementsOrStock skips rows that have
                // neither.
                if (ProductPrintItem.ModePrintProduct != ModePrintProduct.All)
                {
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyWithMovements)
                    {
                        if (item.TypeMovement == null)
                        { continue; }

                    }
                    else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyWithStock)
                    {
                        if (item.Existence <= 0)
                        { continue; }

                    }
                    else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.WithMovementsOrStock)
                    {
                        if (item.TypeMovement == null && item.Existence <= 0)
                        { continue; }
                    }
                }


                // One sheet per product.
                if (!PrintableProducts.Contains(item.LargeCode) || WSpList.Exists(x => x.CurrentCodeProduct == item.LargeCode))
                { continue; }

                // On a name clash a suffix is appended: "X" becomes "X _dup-1", then "X _dup-2",
                // until the name is unused.
                string nameWorksheet = item.LargeCode;
                int n2 = 1;
                while (WSpList.Exists(x => x.WorksheetName == nameWorksheet))
                {
                    nameWorksheet = item.LargeCode + " _dup-" + n2;
                    n2++;
                }

                // Column indexes come from the template; RowIteration starts at the first data row
                // and the builder advances it as rows are added.
                WorksheetProperties wsp = new WorksheetProperties
                {
                    WorksheetName = nameWorksheet,
                    Columns = HeaderReportRowList.Count,
                    RowInitialValues = RowInitialValues,
                    RowIteration = RowInitialValues,
                    ColumnLote = WSpTemplate.ColumnLote,
                    ColumnSeries = WSpTemplate.ColumnSeries,
                    ColumnPetition = WSpTemplate.ColumnPetition,
                    ColumnExchangeRate = WSpTemplate.ColumnExchangeRate,
                    CurrentCodeProduct = item.LargeCode,
                    CoordinatesCharact = new List<(int Row, int Column)>(),
                    CoordinatesLote = new List<(int Row, int Column)>()
                };


                // Lot coordinates are the header cells (title row, one-based column) of the lot
                // and customs columns; those without coordinates are left out.
                HeaderReportRowList.Where(x => x is WSInvStoreLoteAux y && y.Coordinates.Length > 0).ToList().ForEach(x => wsp.CoordinatesLote.Add((RowInitialValues - 1, HeaderReportRowList.IndexOf(x) + 1)));
                // Characteristic coordinates are the title-row cells of the series headers whose
                // Visible flag is true.
                HeaderReportRowList.Where(x => x is WSInvStoreSerieAux y && y.Visible == true).ToList().ForEach(x => wsp.CoordinatesCharact.Add((RowInitialValues - 1, HeaderReportRowList.IndexOf(x) + 1)));

                // Only sheets in WSpList are copied, filled and formatted below.
                WSpList.Add(wsp);

                //Reset consecurive series and lotes
                wsp.SerieSelects = 0;
                // The series and lot counters start at zero for each product sheet.
                wsp.LoteSelects = 0;
            }

            #region Copia Hojas
            //Ruta para copiar las hojas
            foreach (WorksheetProperties WSp in WSpList)
            {
                // Each new sheet is a copy of the first sheet, appended after the last one, so every
                // product sheet inherits the template's headers and layout; the copy must finish
                // before the next step takes the last sheet as the new one.
                await Task.Run(async () => { wb.Worksheets[1].Copy(Missing.Value, wb.Worksheets[wb.Worksheets.Count]); }, CancelTokenGlobal.Token);

                await Task.Run(async () =>
                {
                    // The copy was appended after the last sheet, so the last sheet is the new one
                    // and is renamed for the product.
                    Worksheet NewWorksheet = wb.Worksheets[wb.Worksheets.Count];
                    NewWorksheet.Name = WSp.WorksheetName;
                    WSp.Worksheet = NewWorksheet;
                }, CancelTokenGlobal.Token);
            }
            #endregion

            // Must follow the copies: it reads column indexes from each sheet's headers and may
            // delete sheets and drop them from WSpList.
            await InsertColumnsXSelection(WSpList, ListProductInventory);

            // Each product sheet gets its product: title, warehouse rows, lots, characteristics
            // and the product total.
            foreach (var WSp in WSpList)
            { await new InventoryWorkbookBuilder(this, WSp).OpenTheBook(ListProductInventory.Where(x => x.LargeCode == WSp.CurrentCodeProduct).ToList()); }

            // Assigned inside the task below, which only measures the bulk write.
            Stopwatch stopwatch;

            #region InsertDataInWorksheets
            // Each sheet's rows are written in a single Range.Value assignment of a 2D array.
            // Short rows leave nulls and longer rows are cut at Columns; e.g. 3 rows, 12 columns
            // and first row 10 fill A10:L12.
            await Task.Run(() =>
            {
                DescriptionLabelProgress = "Proceso 5 / 6 Insertando Datos";

                stopwatch = new Stopwatch();
                stopwatch.Start();

                foreach (var WSp in WSpList)
                {
                    object[,] dataTablePropertyArrays = new object[WSp.ListOfArraysRows.Count, WSp.Columns];
                    for (int z = 0; z < dataTablePropertyArrays.GetLength(0); z++)
                    {
                        for (int n = 0; n < WSp.ListOfArraysRows[z].Length && n < WSp.Columns; n++)
                        { dataTablePropertyArrays[z, n] = WSp.ListOfArraysRows[z][n]; }
                    }

                    // Turns the one-based column count into the letter part of an A1 reference for
                    // the range's last column.
                    string CellEndColumn = GetExcelColumnName(WSp.Columns);
                    WSp.Worksheet.Range[$"A{WSp.RowInitialValues}:{CellEndColumn}{WSp.RowInitialValues + dataTablePropertyArrays.GetLength(0) - 1}"].Value = dataTablePropertyArrays;
                }

                stopwatch.Stop();

                // Elapsed milliseconds, formatted with thousands separators, go to the console.
                System.Console.WriteLine("Duración Transformar Matrix e Insertar:" + stopwatch.ElapsedMilliseconds.ToString("N0"));

            });
            #endregion

            #region Aplicando Formulas | GridCells Styles | FreezePanes
            // Per sheet: currency format on the exchange-rate column, a "Total General" row one
            // row below the data (RowIteration is the next free row), number formats, auto-fit and
            // frozen header rows.
            await Task.Run(() =>
            {
                DescriptionLabelProgress = "Proceso 4 / 9 Aplicando Fórmulas y Estilos Globales";

                foreach (var WSp in WSpList)
                {
                    // Only when an exchange-rate column index is set (> 0).
                    if (WSp.ColumnExchangeRate > 0)
                    {
                        string CellColumnExchangeRate = GetExcelColumnName(WSp.ColumnExchangeRate);
                        (WSp.Worksheet.Range[$"{CellColumnExchangeRate}{WSp.RowInitialValues}:{CellColumnExchangeRate}{WSp.RowIteration - 1}", Missing.Value]).NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                    }

                    //Agregando fila para los totales generales
                    string CellColumnIniGlobalA = GetExcelColumnName(columnInvIniUnit - 2);
                    // The label spans the two columns left of initial stock; with initial stock in
                    // column 8 that is F:G.
                    string CellColumnIniGlobalB = GetExcelColumnName(columnInvIniUnit - 1);
                    var range = WSp.Worksheet.Range[$"{CellColumnIniGlobalA}{WSp.RowIteration + 1}:{CellColumnIniGlobalB}{WSp.RowIteration + 1}", Missing.Value];

                    range.Merge();
                    range.Value = "Total General";

                    string CellColumnIniGlobalC = GetExcelColumnName(columnInvIniUnit);
                    string CellColumnIniGlobalD = GetExcelColumnName(columnInvIniImport + 3);
                    // FormulaLocal parses the localized SUMAR.SI (SUMIF). Written to the range
                    // from initial stock to three past initial import, the relative column refs
                    // shift per cell while the $-anchored criteria column stays fixed, so each
                    // cell sums its own column over rows whose label column reads "Total".
                    WSp.Worksheet.Range[$"{CellColumnIniGlobalC}{WSp.RowIteration + 1}:{CellColumnIniGlobalD}{WSp.RowIteration + 1}", Missing.Value].FormulaLocal = $"=SUMAR.SI(${CellColumnIniGlobalB}{WSp.RowInitialValues}:${CellColumnIniGlobalB}{WSp.RowIteration - 1},\"Total\",{CellColumnIniGlobalC}{WSp.RowInitialValues}:{CellColumnIniGlobalC}{WSp.RowIteration - 1})";

                    // Bold font and continuous borders over the whole totals row, label included.
                    var rangeApply = WSp.Worksheet.Range[$"{CellColumnIniGlobalA}{WSp.RowIteration + 1}:{CellColumnIniGlobalD}{WSp.RowIteration + 1}", Missing.Value];
                    rangeApply.Font.Bold = true;
                    rangeApply.Borders.LineStyle = XlLineStyle.xlContinuous;

                    // Number format spans the four columns from initial stock through the totals
                    // row.
                    string CellColumnIniGlobalF = GetExcelColumnName(columnInvIniUnit + 3);
                    (WSp.Worksheet.Range[$"{CellColumnIniGlobalC}{WSp.RowInitialValues}:{CellColumnIniGlobalF}{WSp.RowIteration + 1}", Missing.Value]).NumberFormat = "#,##0.00_);[Red](#,##0.00)";

                    // The import columns get a currency format over the same rows.
                    string CellColumnIniGlobalE = GetExcelColumnName(columnInvIniImport);
                    (WSp.Worksheet.Range[$"{CellColumnIniGlobalE}{WSp.RowInitialValues}:{CellColumnIniGlobalD}{WSp.RowIteration + 1}", Missing.Value]).NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";

                    // Failures in auto-fit, activation or freeze panes are swallowed so the
                    // remaining sheets still get formatted.
                    try
                    {
                        WSp.Worksheet.Columns.AutoFit();
                        WSp.Worksheet.Activate();
                        // Freezes the rows above row 8 of the active sheet, which is why the sheet
                        // is activated first.
                        app.ActiveWindow.SplitRow = 7;
                        app.ActiveWindow.FreezePanes = true;
                    }
                    catch (Exception)
                    {
                    }
                }

            }, CancelTokenGlobal.Token);
            #endregion

            // Removes optional columns per sheet. Each deletion lowers the indexes of the columns
            // to its right, which places lot left of series and series left of petition and
            // exchange rate, so the deletions run from right to left and the earlier indexes stay
            // valid.
            await Task.Run(() =>
            {
                foreach (var WSp in WSpList)
                {
                    if (!WSp.RequireSeries)
                    {
                        // Without series, the column right after the exchange rate is deleted
                        // first, from the title row down to the totals row.
                        string CellRemoveColumn = GetExcelColumnName(WSp.ColumnExchangeRate + 1);

                        (WSp.Worksheet.Range[$"{CellRemoveColumn}{WSp.RowInitialValues - 1}:{CellRemoveColumn}{WSp.RowIteration + 1}", Missing.Value]).Delete(Missing.Value);

                        // Columns tracks the sheet's current width.
                        WSp.Columns -= 1;
                    }

                    if (!WSp.RequirePedimentos)
                    {
                        // The pedimentos block is six columns, from ColumnPetition to
                        // ColumnPetition + 5.
                        string CellRemoveColumnA = GetExcelColumnName(WSp.ColumnPetition);
                        string CellRemoveColumnB = GetExcelColumnName(WSp.ColumnPetition + 5);
                        (WSp.Worksheet.Range[$"{CellRemoveColumnA}{WSp.RowInitialValues - 1}:{CellRemoveColumnB}{WSp.RowIteration + 1}", Missing.Value]).Delete(Missing.Value);

                        // -1 marks the exchange-rate column as absent.
                        WSp.ColumnExchangeRate = -1;
                        WSp.Columns -= 6;
                    }

                    if (!WSp.RequireSeries)
                    {
                        // Removes the series column; the pedimentos and exchange-rate indexes to
                        // its right shift left by one.
                        string CellRemoveColumn = GetExcelColumnName(WSp.ColumnSeries);
                        (WSp.Worksheet.Range[$"{CellRemoveColumn}{WSp.RowInitialValues - 1}:{CellRemoveColumn}{WSp.RowIteration + 1}", Missing.Value]).Delete(Missing.Value);

                        WSp.ColumnExchangeRate -= 1;
                        WSp.ColumnPetition -= 1;

                        WSp.ColumnSeries = -1;
                        WSp.Columns -= 1;
                    }

                    if (!WSp.RequireLotes)
                    {
                        // The lot block is two columns; the three indexes to its right shift left
                        // by two.
                        string CellRemoveColumnA = GetExcelColumnName(WSp.ColumnLote);
                        string CellRemoveColumnB = GetExcelColumnName(WSp.ColumnLote + 1);
                        (WSp.Worksheet.Range[$"{CellRemoveColumnA}{WSp.RowInitialValues - 1}:{CellRemoveColumnB}{WSp.RowIteration + 1}", Missing.Value]).Delete(Missing.Value);

                        WSp.ColumnExchangeRate -= 2;
                        WSp.ColumnPetition -= 2;
                        WSp.ColumnSeries -= 2;

                        WSp.ColumnLote = -1;
                        WSp.Columns -= 2;
                    }
                }

            }, CancelTokenGlobal.Token);
        }

        /// <summary>
        /// Runs only when the database has the Mostrar_Warehousing field in the Serie table.
        /// Otherwise no flags are set and the sheets keep their defaults. A value of 1 reads the
        /// pedimentos, series and lot settings per company catalog code; 0 reads them globally.
        /// </summary>
        private async Task InsertColumnsXSelection(List<WorksheetProperties> WSpList, List<ProductInventory> ListProductInventory)
        {
            await Task.Run(async () =>
            {
                //Compatibilidad con versiones antiguas
                if (DatabaseStore != null && Support.IsInstalledFieldInTable(MasterConnection, DatabaseStore.Name, "Serie", "Mostrar_Warehousing"))
                {
                    // Any value other than 1 or 0 leaves every sheet untouched.
                    int filter_ShowWarehousing = GetValueTable(typeof(Boolean), "Mostrar_Warehousing", Catalogs.CatalogosGenerales.Series, string.Empty, false);

                    if (filter_ShowWarehousing == 1)
                    {
                        // Only sheets with a non-blank product code take part in the per-company
                        // lookup.
                        var WSpList_WarehousingRequired = WSpList.Where(x => x.CurrentCodeProduct != null && x.CurrentCodeProduct.Trim() != string.Empty)
                                                                  .Select(x => new { WSp = x, ProductFind = x.CurrentCodeProduct })
                                                                  .ToList();

                        // Sheet → product row (by LargeCode of ProductInitial) → company
                        // (EnterpriseId to CatalogId) gives each sheet's catalog code; Distinct
                        // uses anonymous-type value equality to drop the repeats caused by several
                        // rows per product.
                        var IdsRequired = WSpList_WarehousingRequired.Join(ListProductInventory.Where(x => x.ProductInitial != null),
                                            x => x.WSp.CurrentCodeProduct,
                                            y => y.ProductInitial.LargeCode,
                                            (x, y) => new { x.WSp, y.ProductInitial.EnterpriseId })
                                                .Join(Enterprise.Items,
                                                    x => x.EnterpriseId,
                                                    y => y.CatalogId,
                                                    (x, y) => new { WSp = x.WSp, y.CatalogCode })
                                                .Distinct()
                                                .ToList();
                        // Each sheet/code pair reads the three settings for its company code.
                        foreach (var row in IdsRequired)
                        {
                            row.WSp.RequirePedimentos = await _ss.ItExistValue(new Search { SearchKey = "IN_PEDIMENTOS", Code = row.CatalogCode }, "1");
                            row.WSp.RequireSeries = await _ss.ItExistValue(new Search { SearchKey = "IN_SERIEINV", Code = row.CatalogCode }, "1");
                            row.WSp.RequireLotes = await _ss.ItExistValue(new Search { SearchKey = "IN_LOTEINV", Code = row.CatalogCode }, "1");

                            // Column indexes are looked up by alias in the sheet's headers only
                            // for the features that are enabled.
                            if (row.WSp.RequirePedimentos)
                            {
                                row.WSp.ColumnExchangeRate = GetIndexByAliasName(row.WSp.Worksheet, "TC");
                                row.WSp.ColumnPetition = GetIndexByAliasName(row.WSp.Worksheet, "Ped");
                            }

                            if (row.WSp.RequireSeries)
                            { row.WSp.ColumnSeries = GetIndexByAliasName(row.WSp.Worksheet, "Serie"); }

                            if (row.WSp.RequireLotes)
                            { row.WSp.ColumnLote = GetIndexByAliasName(row.WSp.Worksheet, "Lote"); }


                            // The visibility settings are read only when series are required.
                            if (row.WSp.RequireSeries)
                            {
                                row.WSp.SerieVisible = await _ss.ItExistValue(new Search { SearchKey = "IN_SERIES_VISIBLE_INVACTUAL", Code = row.CatalogCode }, "1");
                                row.WSp.LoteVisible = await _ss.ItExistValue(new Search { SearchKey = "IN_LOTE_VISIBLE_INVACTUAL", Code = row.CatalogCode }, "1");
                            }
                            else
                            {
                                // The sheet was already copied, so dropping it from WSpList also
                                // deletes it from the workbook instead of leaving it unfilled.
                                WSpList.Remove(row.WSp);
                                row.WSp.Worksheet.Delete();
                            }
                        }

                    }
                    else if (filter_ShowWarehousing == 0)
                    {
                        // Iterates a copy, so WSpList.Remove inside the loop does not break the
                        // enumeration.
                        foreach (var WSp in WSpList.ToList())
                        {
                            // Global settings: the Search carries no Code.
                            WSp.RequireSeries = await _ss.ItExistValue(new Search { SearchKey = "IN_SERIEINV" }, "1");
                            WSp.RequireLotes = await _ss.ItExistValue(new Search { SearchKey = "IN_LOTEINV" }, "1");

                            if (WSp.RequireSeries)
                            {
                                WSp.SerieVisible = await _ss.ItExistValue(new Search { SearchKey = "IN_SERIES_VISIBLE_INVACTUAL" }, "1");

                            }

                            // LoteVisible is read only when lots are required and series are
                            // visible; otherwise it is false.
                            if (WSp.RequireLotes && WSp.SerieVisible)
                            {
                                WSp.LoteVisible = await _ss.ItExistValue(new Search { SearchKey = "IN_LOTE_VISIBLE_INVACTUAL" }, "1");
                            }
                            else
                            {
                                WSp.LoteVisible = false;
                            }

                            // All four column indexes are read from the sheet's headers when
                            // series are required.
                            if (WSp.RequireSeries)
                            {
                                WSp.ColumnSeries = GetIndexByAliasName(WSp.Worksheet, "Serie");
                                WSp.ColumnLote = GetIndexByAliasName(WSp.Worksheet, "Lote");
                                WSp.ColumnPetition = GetIndexByAliasName(WSp.Worksheet, "Ped");
                                WSp.ColumnExchangeRate = GetIndexByAliasName(WSp.Worksheet, "TC");

                                // The settings are read again after the column indexes are taken,
                                // and a sheet whose series are not visible is dropped from further
                                // processing and deleted from the workbook.
                                WSp.RequirePedimentos = await _ss.ItExistValue(new Search { SearchKey = "IN_PEDIMENTOS" }, "1");
                                WSp.RequireSeries = await _ss.ItExistValue(new Search { SearchKey = "IN_SERIEINV" }, "1");
                                WSp.RequireLotes = await _ss.ItExistValue(new Search { SearchKey = "IN_LOTEINV" }, "1");

                                WSp.SerieVisible = await _ss.ItExistValue(new Search { SearchKey = "IN_SERIES_VISIBLE_INVACTUAL" }, "1");

                                if (!WSp.SerieVisible)
                                { WSpList.Remove(WSp); WSp.Worksheet.Delete(); }
                            }
                        }
                    }
                }

            });
        }

        #endregion
    }
}
