/*
 * Backs the per-product profit grid: it loads summarized sales per product, opens the documents of
 * the selected product in a modal window, and exports either the product rows or a list of
 * document movements to Excel. Both exports copy rows into an object array and write it to the
 * sheet through FillExcel, adding a new sheet whenever one reaches its row limit. The members app,
 * wb and ws are shared by the export methods and their local header functions, so headers and data
 * always go to whatever sheet ws holds when a block is written. Progress is shown through the base
 * report view model returned by AsignBaseReport.
 */
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Documents.DocumentsOfProduct;
using Tablero_Comercial.UI.Main;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace Tablero_Comercial.UI.Utility.ProductProfit.Dgv
{
    class DgvProductProfitViewModel : DgvUtilityViewModelBase<Product>, IDgvsReport8020<Product>
    {
        #region Constructors
        public DgvProductProfitViewModel()
        {
        }
        /// <summary>
        /// Used with a ready list: the father's SelectedViewModel points to this instance before
        /// LoadData8020 fills the grid from the given list and sales amount.
        /// </summary>
        public DgvProductProfitViewModel(bool Permission_Excel, BaseReportViewModel ViewModelFather, FilterReport Filter, List<Product> OriginList, double SalesAmount)
            : base(Filter, "Productos")
        {
            #region Properties
            this.Permission_Excel = Permission_Excel;
            #endregion

            #region Asignation Views
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
            #endregion

            LoadData8020(OriginList, SalesAmount);
        }
        /// <summary>
        /// Only links this instance and its father; the base gets no filter here and no data is
        /// loaded, so the grid stays empty until LoadDgvWithFilter runs.
        /// </summary>
        public DgvProductProfitViewModel(bool Permission_Excel, ProductProfitViewModel ViewModelFather)
            : this()
        {
            #region Properties
            this.Permission_Excel = Permission_Excel;
            #endregion

            #region Asignation Views  
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
            #endregion
        }
        /// <summary>
        /// Same wiring as the constructor above, but Permission_Excel keeps its default value.
        /// </summary>
        public DgvProductProfitViewModel(BaseReportViewModel ViewModelFather)
            : this()
        {
            #region Asignation Views  
            ViewModelFather.SelectedViewModel = this;
            this.ViewModelFather = ViewModelFather;
            #endregion
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Writes document movements to a new workbook, one sheet per block of at most NumberLimit
        /// rows, each with its own title, header row, totals and frozen header, then saves to
        /// filename and quits Excel.
        /// </summary>
        protected override void CreateExcel(string filename, FilterReport filter, Export export, List<DocumentMovent> list)
        {
            #region Opciones del Reporte a Generar
            var modeReport = export.ModeReport;
            var BRVM = AsignBaseReport(); //En caso que el dgv principal está dentro de un ventana externa asignar sus controles a el dgv principal 
            #endregion

            #region Objetos para exportar a Excel
            app = new Application();
            wb = app.Workbooks.Add(Type.Missing);
            ws = wb.Worksheets[1];
            #endregion

            // Using declarations dispose these wrappers when the method exits, in reverse order of
            // declaration.
            using var WorkBookObject = new ComWrapper<Application>(app);
            using var wbObject = new ComWrapper<Workbook>(wb);
            using var wssObject = new ComWrapper<Worksheets>(wb);

            #region Variables para la Exportación                   
            // Sheet layout: nine data columns, header row 7 and values from row 8; columns 5 to 8
            // are the amount columns (Importe Ventas to Utilidad) and 9 is Margen, matching the
            // header order below.
            int i = 0, columns = 9, columnInitImport = 5, columnFinImport = 8, columnMargin = 9, InitRowValues = 8;
            bool RequireTotals = true, RequireBorders = true /*Agrega Bordes*/, IsCleanUp = true;
            // Units are summed separately for TypeProduct 2 and for all other types; both sums
            // belong to the current sheet only and go to FillExcel with that sheet's block.
            double UnitsTypeProduct2 = 0, UnitsOtherTypes = 0;
            int IncrementColumnWidth_minColumn = 4, IncrementColumnWidth_maxColumn = 9, IncrementColumnWidth_increment = 1;
            // Counts rows written across all sheets; it drives the progress bar and the
            // remaining-row count when a new sheet starts.
            int IterationPrevius = 0;

            var ProductIni = string.IsNullOrEmpty(filter.InitialCode) ? "(Ninguno)" : filter.InitialCode;
            var ProductFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : "Producto Final: " + filter.FinalCode;
            #endregion

            #region Funciones Locales    
            // Reads ws when called, so after ws is switched to a new sheet the title block and
            // header row are written onto that new sheet.
            void TitlesOfsummarized()
            {
                var parans = new ParamsHeaderExportWorksheet()
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = "Utilidad por Producto Reporte Resumido",
                    DescriptionLabel1 = string.Format("{0:dd/MM/yyyy} Al {1:dd/MM/yyyy}", filter.InitialDate, filter.FinalDate),
                    DescriptionLabel2 = "Documento Modelo: " + filter.ModelName + " Producto Inicial: " + ProductIni + " " + ProductFin
                };

                Headers.HeaderExportWorksheetBy(parans);

                var parans2 = new ParamsHeaderColumnsWorksheet()
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = new object[] { "#", "Código", "Producto", "Unidades", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                    Row = 7, //Fila DIFERENTE A ZERO
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders,
                };
                Headers.HeaderColumnsWorksheetBy(parans2);
            }
            #endregion

            #region Recorrido de la Lista y Exportación a Excel de toda la Data         
            int ItemNumber = 1;

            #region Cantidad Máxima de registros que puede tener un documento (bloque de datos)
            // A sheet holds at most 999,992 data rows, 1,000,000 minus the 8 rows before the data
            // start; the array takes the smaller of the list size and that limit, so an empty list
            // gives a zero-row array.
            var NumberLimit = 1000000 - InitRowValues;
            object[,] dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
            #endregion

            BRVM.VisibilityProgress = Visibility.Visible;

            #region Dentro del recorrido de la Lista Obtenida y el llenado de todas las Filas del ArrayList en la última columna  
            foreach (var item in list)
            {
                // Cancellation only stops the loop; the rows collected so far are still written
                // and the workbook is saved.
                if (CancelTokenGlobal.Token.IsCancellationRequested) { break; }

                // Example: with 1,000,000 movements the first 999,992 fill the array; when the
                // next item arrives i equals the limit, so the full block is written, a sheet is
                // added, and the next array gets 1,000,000 - 999,992 = 8 rows.
                if (i >= NumberLimit) //solo si el número de ítems es mayor al máximo de registros capaces de recibir un documento (bloque de datos)
                {
                    TitlesOfsummarized();
                    FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, IsCleanUp, false, true, UnitsTypeProduct2, UnitsOtherTypes,
                        Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);

                    ws.Columns.AutoFit();
                    UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment); //Reduce el tamaño de las Columnas en base al incremento            
                    // Freezes rows 1 to 7 so the header stays visible; an exception here is
                    // ignored and the export continues.
                    try { app.Application.ActiveWindow.SplitRow = InitRowValues - 1; app.Application.ActiveWindow.FreezePanes = true; } catch (Exception) { }

                    ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);//Crea una nueva hoja de calculo            

                    //Reestablece el range de la hoja de Excel en base a los valores a exportar nuevamente
                    var diff = list.Count - IterationPrevius;

                    // diff is at least 1 here because the current item is not yet counted, so the
                    // array, the row index and both unit sums are reset for the new sheet.
                    if (diff > 0)
                    {
                        dataInArray = new object[diff < NumberLimit ? diff : NumberLimit, columns];
                        i = 0;
                        UnitsTypeProduct2 = 0;
                        UnitsOtherTypes = 0;
                    }
                }

                #region Recorrido por las Columnas y Asignación de los Valores del Objeto DocumentsMovents a Exportar
                if (item.TypeProduct == 2) { UnitsTypeProduct2 += item.UnitsHidden; }
                else { UnitsOtherTypes += item.UnitsHidden; }

                // ItemNumber is never reset, so numbering continues across sheets; every value is
                // stored as text formatted with the current culture.
                dataInArray[i, 0] = string.Format("{0}", ItemNumber);
                dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeProduct);
                dataInArray[i, 2] = item.NameProduct ?? "";
                dataInArray[i, 3] = string.Format("{0}", item.UnitsHidden);
                dataInArray[i, 4] = string.Format("{0}", item.SalesAmount);
                dataInArray[i, 5] = string.Format("{0}", item.Discount);
                dataInArray[i, 6] = string.Format("{0}", item.AmountCost);
                dataInArray[i, 7] = string.Format("{0}", item.Utility);
                dataInArray[i, 8] = string.Format("{0}", item.Margin);
                #endregion

                i++;
                ItemNumber++;
                IterationPrevius++; 

                // Updated once per row with the rows done so far and the list size.
                BRVM.SetValueProgressNonConcurrent(IterationPrevius, list.Count);
            }
            #endregion

            // The bar turns indeterminate for the final write, which reports no per-row progress.
            BRVM.IsIndeterminate = true;
            // The last block goes to the current sheet; i is its row count, smaller than the array
            // length only when cancellation ended the loop early.
            TitlesOfsummarized();

            //Hace referencia al rango del reporte
            FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, IsCleanUp, false, true, UnitsTypeProduct2, UnitsOtherTypes,
                        Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);
            
            // If fitting, widening, saving or quitting fails, Excel is closed and the exception
            // is rethrown.
            try
            {
                WorksheetHelper.WorksheetAutoFitNoLineSplitRow(ws, (uint)(InitRowValues - 1), null);
                ColumnsHelper.IncrementColumnWidthByRange(ws, (uint)IncrementColumnWidth_minColumn, (uint)IncrementColumnWidth_maxColumn, IncrementColumnWidth_increment); //Reduce el tamaño de las Columnas en base al incremento            
                InstanceHelper.SaveWorkbookAndQuitApplication(app, wb, filename);
            }
            catch (Exception)
            {
                try { wb.Close(false); app.Quit(); } catch (Exception) { }
                throw;
            }
            #endregion
        }
        /// <summary>
        /// Exports the grid's product rows: one worker task fills the blocks and writes every full
        /// sheet, a second one writes the last block, saves and quits Excel, and the COM objects
        /// are released only after both have finished.
        /// </summary>
        protected override async Task CreateExcel(string filename, FilterReport filter, List<Product> list)
        {
            #region Cancel Token Global
            // A new token source for each export, so a cancellation from an earlier run cannot
            // stop this one; the loop checks it before each row.
            CancelTokenGlobal = new System.Threading.CancellationTokenSource();
            #endregion

            // The wait cursor stays on until both worker tasks have completed.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            #region Variables Utilizadas Para la Exportación       
            app = new Application();
            wb = app.Workbooks.Add(Type.Missing);
            ws = wb.Worksheets[1];
            Microsoft.Office.Interop.Excel.Range xlRange = (Microsoft.Office.Interop.Excel.Range)ws.UsedRange;

            BaseReportViewModel BRVM = AsignBaseReport();
            #region Title Lines and Summarized Format
            var ProductIni = string.IsNullOrEmpty(filter.InitialCode) ? "(Ninguno)" : filter.InitialCode;
            var ProductFin = string.IsNullOrEmpty(filter.FinalCode) ? "" : "Producto Final: " + filter.FinalCode;
            #endregion

            // Declaración de Variables para Limitar y gererar los bloques de datos de Excel. 
            int i = 0, columns = 8, columnInitImport = 4, columnFinImport = 7, columnMargin = 8, InitRowValues = 8;

            // Declaración de Variables Globales para generar el Reporte
            bool RequireTotals = true, RequireBorders = true;
            // countProgress counts rows across all sheets and gives both the progress value and
            // the remaining-row count for a new sheet.
            int countProgress = 0, number = 1;
            // Column widths are widened over columns 4 to 8, the amount and margin columns of this
            // eight-column layout.
            int IncrementColumnWidth_minColumn = 4, IncrementColumnWidth_maxColumn = 8, IncrementColumnWidth_increment = 1;
            #endregion

            #region Recorrido de la Lista y Exportación a Excel de toda la Data  
            #region Cantidad Máxima de registros que puede tener un documento (bloque de datos)       
            // Same limit as the movements export: 999,992 data rows per sheet, with values
            // starting at row 8.
            var NumberLimit = 1000000 - InitRowValues;
            object[,] dataInArray = new object[list.Count < NumberLimit ? list.Count : NumberLimit, columns];
            #endregion

            await Task.Run(async () =>
            {
                BRVM.VisibilityProgress = Visibility.Visible;

                #region Dentro del recorrido de la Lista Obtenida y el llenado de todas las Filas del ArrayList en la última columna  
                foreach (var item in list)
                {
                    if (CancelTokenGlobal.Token.IsCancellationRequested) { break; }

                    // Example: with 1,000,000 products the sheet is written when item 999,993
                    // arrives; diff = 1,000,000 - 999,992 = 8 sizes the array for the next sheet.
                    if (i >= NumberLimit) //solo si el número de ítems es mayor al máximo de registros capaces de recibir un documento (bloque de datos)
                    {
                        // TitlesOfsummarized returns a task that is already complete, so the
                        // headers are written before FillExcel runs; this export passes zero for
                        // both unit sums.
                        await TitlesOfsummarized(); FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, false, false, false, 0, 0,
                            Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);

                        ws.Columns.AutoFit(); UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment); //Reduce el tamaño de las Columnas en base al incremento            
                        try { app.Application.ActiveWindow.SplitRow = InitRowValues - 1; app.Application.ActiveWindow.FreezePanes = true; } catch (Exception) { }

                        ws = wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count]);//Crea una nueva hoja de calculo
                        // Points xlRange at the used range of the newly added sheet.
                        xlRange = ws.UsedRange; //Reestablece el range de la hoja de Excel en base a los valores a exportar nuevamente   

                        //Reestablece el range de la hoja de Excel en base a los valores a exportar nuevamente
                        var diff = list.Count - countProgress;

                        // diff is at least 1 because the current product is not yet counted, so
                        // the array and row index are always reset for the new sheet.
                        if (diff > 0)
                        {
                            dataInArray = new object[diff < NumberLimit ? diff : NumberLimit, columns];
                            i = 0;
                        }
                    }

                    #region Recorrido por las Columnas y Asignación de los Valores del Objeto DocumentsMovents a Exportar
                    // The row number is taken from the product itself, not counted here;
                    // LoadDgvWithFilter numbers the rows from 1.
                    dataInArray[i, 0] = string.Format("{0}", item.Number);
                    dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.Code);
                    dataInArray[i, 2] = item.Name ?? "";
                    dataInArray[i, 3] = string.Format("{0}", item.SalesAmount);
                    dataInArray[i, 4] = string.Format("{0}", item.Discount);
                    dataInArray[i, 5] = string.Format("{0}", item.AmountCost);
                    dataInArray[i, 6] = string.Format("{0}", item.Utility);
                    dataInArray[i, 7] = string.Format("{0}", item.Margin);
                    #endregion

                    // SetValueProgress takes the total first and the count second, the reverse of
                    // SetValueProgressNonConcurrent in the movements export.
                    i++; number++; countProgress++; await BRVM.SetValueProgress(list.Count, countProgress);
                }
                #endregion
            });

            try
            {
            await Task.Run(async () =>
            {
                BRVM.IsIndeterminate = true;

                // Writes the headers and the last block, whose row count is i, onto the sheet that
                // is current now.
                await TitlesOfsummarized(); FillExcel(columns, columnInitImport, columnFinImport, columnMargin, InitRowValues, dataInArray, i, RequireTotals, RequireBorders, false, false, false, 0, 0,
                    Entities.Domain.ActionModeFormulaExcel.FormulaWithComplexSubtotal, false, 0);

                // A failure in auto-fit, widening or freezing is ignored, so the save below still
                // runs.
                try
                {
                    ws.Columns.AutoFit(); UtilitiesForExcel.IncrementColumnWidth(ref ws, IncrementColumnWidth_maxColumn, IncrementColumnWidth_minColumn, IncrementColumnWidth_increment); //Reduce el tamaño de las Columnas en base al incremento            
                    app.Application.ActiveWindow.SplitRow = InitRowValues - 1; app.Application.ActiveWindow.FreezePanes = true;
                }
                catch (Exception) { }

                // Activates the first sheet before saving, so the saved workbook opens on it.
                try
                {
                    wb.Activate(); ((Worksheet)wb.Worksheets[1]).Activate();
                    wb.SaveAs(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    wb.Close(true);
                }
                catch (Exception) { wb.Close(false); throw; }
                finally { app.Quit(); }
                // The progress bar is hidden and reset only after the workbook is saved and Excel
                // has quit.
                BRVM.VisibilityProgress = Visibility.Hidden;
                BRVM.IsIndeterminate = false;
            });
            }
            finally
            {
            System.Windows.Input.Mouse.OverrideCursor = null;

            #region CleanUp - Para Evitar el mal funcionamiento del Excel (invalidez del dominio),  (Garbage Collector)       
            // Releases the sheet, workbook and application in that order; ws refers only to the
            // last sheet created.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(app);                         
            #endregion
            }
            #endregion

            #region Functions Private
            // Builds the title block over columns 1 to 10 and the eight-column header row at row 7
            // on the sheet ws holds at call time, then returns a completed task.
            Task TitlesOfsummarized()
            {
                var parans = new ParamsHeaderExportWorksheet()
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Settings.Default.CompanyName,
                    ExportTitle = "Reporte 8020 Utilidad por Producto",
                    DescriptionLabel1 = string.Format("{0:dd/MM/yyyy} Al {1:dd/MM/yyyy}", filter.InitialDate, filter.FinalDate),
                    DescriptionLabel2 = "Documento Modelo: " + filter.ModelName + " Producto Inicial: " + ProductIni + " " + ProductFin
                };

                Headers.HeaderExportWorksheetBy(parans);

                var parans2 = new ParamsHeaderColumnsWorksheet()
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = new object[] { "#", "Código", "Producto", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                    Row = 7, //Fila DIFERENTE A ZERO
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders,
                };

                Headers.HeaderColumnsWorksheetBy(parans2);
                return Task.CompletedTask;
            }
            #endregion
        }

        /// <summary>
        /// Opens the documents of the selected product in a modal window owned by the main window;
        /// it reads the Id of DgvUtilityCurrent, so a row must be selected.
        /// </summary>
        protected override void ExecuteClickDgvDocument(object obj)
        {
            // Works on a clone, so switching the report type and product does not change the
            // filter this grid uses.
            var filter = (FilterReport)Filter.Clone();            
            filter.TypeReportValue = TypeReport.DocumentProduct; //DV - Documets of Products
            filter.IdProduct = DgvUtilityCurrent.Id;

            System.Windows.Window main = null;
            // Takes the first open MainView as owner; if none is open, main stays null and the
            // dialog has no owner.
            foreach (System.Windows.Window item in System.Windows.Application.Current.Windows)
                if (item is MainView)
                { main = item; break; }

            DocumentsOfProductView DMov = new(main, Permission_Excel, filter);
            // ShowDialog blocks here until the documents window is closed.
            DMov.ShowDialog();
        }
        /// <summary>
        /// Reloads the grid from the current Filter: summarized data by product, converted to
        /// Product rows, numbered, with the first row selected and the totals recalculated.
        /// </summary>
        internal override async Task LoadDgvWithFilter()
        {
            // Replaces the token source, so a cancellation left from an earlier export does not
            // affect the next one.
            CancelTokenGlobal = new(); //Cancel Token Global
            int count = 1;
            // count is captured by the Select lambda and ToList runs it once, so rows get 1, 2, 3
            // in result order; a null result gives an empty list.
            DgvUtilityList = (await DataWithFilterAsync(Filter, ModeReportGeneration.summarized, ByWay.Product, true))
                             ?.Select(item => { var r = item.ToProduct(); r.Number = count++; return r; }).ToList() ?? new List<Product>();

            // FirstOrDefault leaves the selection null when no rows were returned.
            DgvUtilityCurrent = DgvUtilityList.FirstOrDefault(); //Colocar la 1ra Fila de seleccionada
            // Totals are computed from the full loaded list and given to the base report view
            // model that AsignBaseReport returns.
            CalculateTotals(AsignBaseReport(), DgvUtilityList.Select(Product => { return Product; }));
        }
        #endregion
    }
}
