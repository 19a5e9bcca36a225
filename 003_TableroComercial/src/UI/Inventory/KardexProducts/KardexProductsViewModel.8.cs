using TelneLin.SDKCom;
using LiveCharts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Dashboard;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    partial class KardexProductsViewModel : ProductViewModelBase
    {
        public async Task GenerateReportExcel(string path,
            bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct,
            bool IsChecked_PresentationOrder_ByCapture, bool IsChecked_PresentationOrder_ByDate_Capture, bool IsChecked_PresentationOrder_ByDate_ModelDoc_Capture,
            bool IsChecked_InventoryType_Global, bool IsCheked_PrintProduct_OnlyProductsWithMovement, bool IsChecked_InventoryType_Store)
        {
            // The wait cursor is set here and is not reset anywhere in this method.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // A new Excel instance and workbook are created on every call. Both are kept in fields
            // so the Global and Store builders can add sheets to the same workbook.
            app = new Microsoft.Office.Interop.Excel.Application();
            wb = app.Workbooks.Add();

            // This is passed as the initial row count to the Global and Store builders. The Global
            // builder places its headers using each sheet's own RowInitialValues.
            int actCountRowsInHandles = 8;

            List<Tablero_Comercial.Entities.Domain.Kardex> ListProductInventory = new List<Entities.Domain.Kardex>();

            FilterReport Filter = new FilterReport()
            {
                InitialCode = SearchAproxProductContext.SearchSelectInitial.Code,
                FinalCode = SearchAproxProductContext.SearchSelectFinal.Code,
                InitialWareHouse = SearchAproxStoreContext.SearchSelectInitial.Code,
                FinalWareHouse = SearchAproxStoreContext.SearchSelectFinal.Code,
                InitialDate = InitialDate,
                FinalDate = FinalDate,
                ClassificationProduct = Entities.Domain.Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true)
            };

            // The flags are checked in priority order, so if several are set, All wins over Active
            // and Active wins over Inactive. If none is set, ProductStatus keeps its default.
            if (IsChecked_ProductState_All)
            {
                Filter.ProductStatus = ProductStatus.All;
            }
            else if (IsChecked_ProductState_ActiveProduct)
            {
                Filter.ProductStatus = ProductStatus.Active;
            }
            else if (IsChecked_ProductState_InactiveProduct)
            {
                Filter.ProductStatus = ProductStatus.Inactive;
            }

            // The same rule applies here: the first checked order option wins. If none is checked,
            // Filter.Kardex keeps its default.
            if (IsChecked_PresentationOrder_ByCapture)
            {
                Filter.Kardex = KardexOrder.CaptureOrder;
            }
            else if (IsChecked_PresentationOrder_ByDate_Capture)
            {
                Filter.Kardex = KardexOrder.DateCaptureOrder;
            }
            else if (IsChecked_PresentationOrder_ByDate_ModelDoc_Capture)
            {
                Filter.Kardex = KardexOrder.DateModelCaptureOrder;
            }

            // The bar stays indeterminate until SetValueProgress reports concrete counts from the
            // styling passes.
            IsIndeterminate = true;
            ValueProgress = 0;

            // The step count is 10 for both inventory types, so the label reads the same either
            // way.
            int guestNumberOfStep = (IsChecked_InventoryType_Global) ? 10 : 10;

            VisibilityProgress = Visibility.Visible;
            DescriptionLabelProgress = $"Proceso 1 / {guestNumberOfStep} Consultando Base de Datos";

            if (IsChecked_InventoryType_Global)
            {
                await Task.Run(async () =>
                {
                    await App.Current.Dispatcher.Invoke(async () =>
                    {
                    });
                }, CancelTokenGlobal.Token);

                await GenerateReportGlobalAsync(
                    ListProductInventory, actCountRowsInHandles,
                    IsChecked_ProductState_All,
                    IsChecked_ProductState_ActiveProduct,
                    IsChecked_ProductState_InactiveProduct,
                    IsCheked_PrintProduct_OnlyProductsWithMovement);
            }
            else if (IsChecked_InventoryType_Store)
            {
                await Task.Run(async () =>
                {
                    List<XElement> storeListXElement = new List<XElement>();

                    await App.Current.Dispatcher.Invoke(async () =>
                    {
                        DataTable dtIni = new DataTable();
                        // Each single quote in the warehouse codes is doubled so that a code
                        // containing an apostrophe stays inside the SQL string literal. A null
                        // code gives an empty literal.
                        dtIni = database.GetDbData($"Select AlmacenID, Codigo AS Cod, Nombre AS Nombr From admAlmacenes Where Codigo >= '{SearchAproxStoreContext.SearchSelectInitial.Code?.Replace("'", "''")}' And Codigo <= '{SearchAproxStoreContext.SearchSelectFinal.Code?.Replace("'", "''")}' ");

                        // The specific XML query runs only when at least one warehouse falls
                        // inside the selected code range.
                        if (dtIni.Rows.Count > 0)
                        {
                            XElement currentXElement;

                            currentXElement = await database.GetXElementSpecific(
                                SearchAproxStoreContext.SearchSelectInitial.Code,
                                SearchAproxStoreContext.SearchSelectFinal.Code,
                                Filter.FolioInicial, Filter.FolioFinal, Filter.ClassificationProduct,
                                InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code,
                                SearchAproxProductContext.SearchSelectFinal.Code, "%", 1, 1,
                                Filter.IsShowSucursal, Filter.IsShowStore, Filter.IsShowCostLote,
                                fiscalYear: Filter.Ejercicio, IsLogicalTruco: ConfigurationTransactions.IsLogicalTrucoNode);
                        }

                        // This query runs whether or not any warehouse matched. Its result is
                        // always appended to storeListXElement.
                        storeListXElement.Add(await database.GetXElementSpecific(
                                    SearchAproxStoreContext.SearchSelectInitial.Code,
                                    SearchAproxStoreContext.SearchSelectFinal.Code,
                                    Filter.FolioInicial, Filter.FolioFinal, Filter.ClassificationProduct,
                                    InitialDate, FinalDate, SearchAproxProductContext.SearchSelectInitial.Code,
                                    SearchAproxProductContext.SearchSelectFinal.Code, "%", 1, 1,
                                    Filter.IsShowSucursal, Filter.IsShowStore, Filter.IsShowCostLote,
                                    fiscalYear: Filter.Ejercicio, IsLogicalTruco: ConfigurationTransactions.IsLogicalTrucoNode));
                    });

                    List<List<Kardex>> list = new List<List<Kardex>>();
                    // The status flags are passed as their bool.ToString() text ("True"/"False"),
                    // not as a ProductStatus value.
                    list = currentProduct.GetListOfIvenKardexEntityWithFilterToGenerateKardex(IsChecked_ProductState_All.ToString(),
                        IsChecked_ProductState_ActiveProduct.ToString(), IsChecked_ProductState_InactiveProduct.ToString());

                    // Each inner list is flattened into a single list of Kardex rows, in the order
                    // the lists were returned.
                    ListProductInventory.AddRange(list.SelectMany(x => x));

                    list = currentProduct.GetListOfIvenKardexEntityWithFilterToGenerateKardex(
                        IsChecked_ProductState_All.ToString(),
                        IsChecked_ProductState_ActiveProduct.ToString(), IsChecked_ProductState_InactiveProduct.ToString());

                    // These rows are appended after the previous batch. Rows already in the list
                    // are not replaced.
                    ListProductInventory.AddRange(list.SelectMany(x => x));
                }, CancelTokenGlobal.Token);

                await GenerateReportStoreAsync(ListProductInventory, actCountRowsInHandles,
                    IsChecked_ProductState_All,
                    IsChecked_ProductState_ActiveProduct,
                    IsChecked_ProductState_InactiveProduct,
                    IsCheked_PrintProduct_OnlyProductsWithMovement);
            }

            // The first worksheet is activated before saving, so the file opens on that sheet.
            wb.Activate();
            ((Excel.Worksheet)wb.Worksheets[1]).Activate();

            // The workbook is saved with its access mode unchanged. Every other SaveAs argument is
            // left at the Excel default through Type.Missing.
            wb.SaveAs(path, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            // The workbook is closed with SaveChanges true and then the Excel process is asked to
            // quit. Both steps run only if the report build above did not throw.
            wb.Close(true, Type.Missing, Type.Missing);
            app.Quit();

            await Task.FromResult(Task.CompletedTask);
        }

        public async Task GenerateReportGlobalAsync(List<Tablero_Comercial.Entities.Domain.Kardex> ListKardex, int RowInitialValues,
            bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, bool IsCheked_PrintProduct_OnlyProductsWithMovement)
        {
            try
            {
                int columnInUnits = 0;
                int columnInImports = 0;

                List<Entities.Domain.WorksheetProperties> worksheetPropertiesList = new List<Entities.Domain.WorksheetProperties>();

                #region Creación de Worksheet

                // One worksheet is created per distinct warehouse name (x.Almacen), sorted
                // ascending. If there are no Kardex rows, null is passed instead of a name list.
                worksheetPropertiesList = await Task.Run(() => ExportKitAddInMicrosoftOfficeInteropExcel.Worksheets.GetWorkshetListFrom(
                    app,
                    wb,
                    ListKardex.Count() > 0 ? ReporteroAvanzado.ReturnUniqueListFromIEnumerableByLambda(ListKardex,
                        x => new Well() { Name = x.Almacen, Color = $"Nombre único: {x.Almacen}" }, SortingForEnum.ASC) : null
                ), CancelTokenGlobal.Token);

                #endregion

                #region Iniciando header

                foreach (var items in worksheetPropertiesList)
                {
                    string ProductIni, ProductFin;
                    ProductIni = ProductFin = string.Empty;

                    // The view-model search contexts and the Excel workbook are accessed through
                    // the UI dispatcher, so the whole header build for a sheet runs on the UI
                    // thread.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        // An empty initial code prints "(Ninguno)". An empty final code drops the
                        // "Al:" part entirely.
                        ProductIni = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectInitial.Code) ? $"(Ninguno)" : SearchAproxProductContext.SearchSelectInitial.Code;
                        ProductFin = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectFinal.Code) ? $"" : "Al: " + SearchAproxProductContext.SearchSelectFinal.Code;

                        ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet p = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet();
                        p.Workbook = wb;
                        p.Worksheet = items.Worksheet;
                        p.FirstColumn = 1;
                        // The report title block spans columns 1 to 10, regardless of how many
                        // data columns the sheet has.
                        p.LastColumn = 10;
                        p.SystemName = Tablero_Comercial.Domain.RuntimeEnvironment.SystemName;
                        p.SystemVersion = Tablero_Comercial.Domain.RuntimeEnvironment.Version;
                        p.DTGeneration = DateTime.Now;
                        p.Company = Properties.Settings.Default.CompanyName;
                        // The title follows the same priority as the status filter. With no status
                        // flag set, the title is empty.
                        p.ExportTitle = IsChecked_ProductState_All ? $"Kardex Global Todos los Productos" :
                            IsChecked_ProductState_ActiveProduct ? $"Kardex Global Productos Activos" :
                                IsChecked_ProductState_InactiveProduct ? $"Kardex Global Productos Inactivos" : "";

                        p.DescriptionLabel1 = $"Del {InitialDate:dd/MM/yyyy} Al {FinalDate:dd/MM/yyyy}";
                        p.DescriptionLabel2 = $"Del Producto: {ProductIni} {ProductFin}";

                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(p);

                        #region Creación de headers (Special and normal)

                        List<object> columnasHeader = new List<object>() { "Fecha", "Serie", "Folio",
                    "Concepto", "Almacén", "Entradas" };

                        // columnInUnits is taken after the first six titles, giving 6, which is
                        // the "Entradas" column F. The three-column "En Unidades" band therefore
                        // covers F..H (Entradas, Salidas, Existencia).
                        columnInUnits = columnasHeader.Count;

                        columnasHeader.AddRange(new List<object> { "Salidas", "Existencia", "Costo",
                    "Entradas" });

                        // columnInImports is 10, the second "Entradas" column J. The "En Importes"
                        // band covers J..L (Entradas, Salidas, Costo Total). These are the same
                        // F:H and J:L blocks that the styling passes border and bold.
                        columnInImports = columnasHeader.Count;

                        columnasHeader.AddRange(new List<object> { "Salidas", "Costo Total", "Lote" });

                        // These column positions are 1-based counts taken right after each title
                        // is added: Lote = 13, Serie = 15, Pedimentos = 16, Tipo de cambio = 21.
                        // Reordering or inserting titles shifts every later index.
                        items.ColumnLote = columnasHeader.Count;

                        columnasHeader.AddRange(new List<object> { "Fecha de Caducidad", "Serie" });

                        items.ColumnSeries = columnasHeader.Count;

                        columnasHeader.Add("Pedimentos");
                        items.ColumnPetition = columnasHeader.Count;

                        columnasHeader.AddRange(new List<object> { "Fecha Pedimento", "Numero Aduana", "Aduana",
                    "Clave SAT", "Tipo de cambio" });

                        items.ColumnExchangeRate = columnasHeader.Count;

                        // Columns is the total title count, 21.
                        items.Columns = columnasHeader.Count;

                        // The grouped band headers go two rows above the first data row, and the
                        // column titles go one row above it (RowInitialValues - 1). Data therefore
                        // starts at RowInitialValues.
                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.SpecialExtraColumnsHeadersBy(wb, items.Worksheet,
                            (uint)(items.RowInitialValues - 2),
                            new ExportKitAddInMicrosoftOfficeInteropExcel.Models.SpecialHeaderDefinition()
                            {
                                Value = "En Unidades",
                                LeftColumn = (uint)columnInUnits,
                                ColumnSpan = 3,
                                InteriorCellColor = System.Drawing.Color.Red,
                                FontColor = System.Drawing.Color.White
                            },
                            new ExportKitAddInMicrosoftOfficeInteropExcel.Models.SpecialHeaderDefinition()
                            {
                                Value = "En Importes (Costo Histórico)",
                                LeftColumn = (uint)columnInImports,
                                ColumnSpan = 3,
                                InteriorCellColor = System.Drawing.Color.Red,
                                FontColor = System.Drawing.Color.White
                            }
                        );

                        ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet px = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet();
                        px.Workbook = wb;
                        px.Worksheet = items.Worksheet;
                        px.ColumnHeaders = columnasHeader.ToArray();
                        px.Row = (uint)(items.RowInitialValues - 1);
                        px.LeftColumn = 1;
                        px.IsWithAutoFilter = false;

                        px.InteriorCellColor = Tablero_Comercial.Domain.RuntimeEnvironment.InteriorColorHeaders;
                        px.FontColor = Tablero_Comercial.Domain.RuntimeEnvironment.FontColorHeaders;

                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(px);

                        #endregion
                    });
                }

                #endregion

                foreach (var items in worksheetPropertiesList)
                {
                    // Each worksheet gets its own progress bag, counter and log locks. Each lock
                    // serialises error logging for one styling pass only.
                    ConcurrentBag<int> progress = new ConcurrentBag<int>();
                    object lockErrorSaveTitleEntity = new object();
                    object lockErrorSaveRowInitialInv = new object();
                    object lockErrorSaveDataEntity = new object();
                    object lockErrorSaveImportsTotEntity = new object();
                    object lockErrorSaveCharact = new object();
                    int CountStyle = 0;
                    // The total is the number of title ranges for this sheet, so the first pass
                    // reports progress out of that number.
                    int totalStyles = items.GetTupleRange().Length;

                    // Ranges are styled in parallel against a single COM worksheet. Each range is
                    // retried until it succeeds or cancellation is requested, so a range that
                    // keeps failing is retried until the token is cancelled.
                    await Task.Run(() => items.GetTupleRange().AsParallel().ForAll(x =>
                    {
                        bool IsSuccessRange = false;
                        Excel.Range range;

                        while (!CancelTokenGlobal.Token.IsCancellationRequested && !IsSuccessRange)
                        {
                            try
                            {
                                range = items.Worksheet.Range[$"A{x.Item1}:C{x.Item2}"];

                                if (range != null)
                                {
                                    range.Font.Bold = true;
                                    IsSuccessRange = true;
                                }
                                else
                                {
                                    // A null range is turned into a COMException so that it goes
                                    // through the same log-and-retry path as a failed COM call.
                                    throw new COMException($"No fue posible generar rango A{x.Item1}:C{x.Item2}");
                                }
                            }
                            catch (COMException e)
                            {
                                lock (lockErrorSaveTitleEntity)
                                {
                                    Configuracion.GuardarError($"throw in Styles TitleEntity Kardex Global " +
                                    $"Message:{e.Message} Source: {e.Source}");
                                }

                                // Leaving the flag false makes the while loop try the same range
                                // again.
                                IsSuccessRange = false;
                            }
                        }

                        // Interlocked.Increment is needed because several PLINQ workers finish
                        // ranges at the same time. Each finished range counts once, even after
                        // retries.
                        progress.Add(Interlocked.Increment(ref CountStyle));

                        // Progress is pushed through the dispatcher because the bound progress
                        // properties belong to the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                            SetValueProgress(CountStyle, totalStyles));
                    }), CancelTokenGlobal.Token);

                    // The counter restarts for the remaining four passes. Their total is summed so
                    // that one bar runs from 0 to the combined count across all four.
                    CountStyle = 0;

                    totalStyles = items.GetTupleRangeRowInitialInv().Length + items.GetTupleRangeDataEntity().Length + 
                        items.GetTupleRangeImportsTot().Length + items.GetTupleRangeCharact().Length;

                    await Task.Run(() => items.GetTupleRangeRowInitialInv().AsParallel().ForAll(x =>
                    {
                        bool IsSuccessRange3 = false;
                        Excel.Range range;

                        while (!CancelTokenGlobal.Token.IsCancellationRequested && !IsSuccessRange3)
                        {
                            try
                            {
                                range = items.Worksheet.Range[$"F{x}:H{x},J{x}:L{x}"];

                                if (range != null)
                                {
                                    range.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                                    range.Font.Bold = true;
                                    IsSuccessRange3 = true;
                                }
                                else
                                {
                                    throw new COMException($"No fue posible generar rango F{x}:H{x},J{x}:L{x}");
                                }
                            }
                            catch (COMException e)
                            {
                                lock (lockErrorSaveRowInitialInv)
                                {
                                    Configuracion.GuardarError($"throw in Styles RowInitialInv Kardex Global " +
                                    $"Message:{e.Message} Source: {e.Source}");
                                }

                                IsSuccessRange3 = false;
                            }
                        }

                        progress.Add(Interlocked.Increment(ref CountStyle));

                        Application.Current.Dispatcher.Invoke(() =>
                                this.SetValueProgress(CountStyle, totalStyles));
                    }));

                    await Task.Run(() => items.GetTupleRangeDataEntity().AsParallel().ForAll(x =>
                    {
                        bool IsSuccessRange4 = false;
                        Excel.Range range;

                        while (!CancelTokenGlobal.Token.IsCancellationRequested && !IsSuccessRange4)
                        {
                            try
                            {
                                // Each data range is bordered from column A through strColLast
                                // over rows Item1..Item2.
                                range = items.Worksheet.Range[$"A{x.Item1}:{strColLast}{x.Item2}"];

                                if (range != null)
                                {
                                    range.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                                    IsSuccessRange4 = true;
                                }
                                else
                                {
                                    throw new COMException($"No fue posible generar rango A{x.Item1}:{strColLast}{x.Item2}");
                                }
                            }
                            catch (COMException e)
                            {
                                lock (lockErrorSaveDataEntity)
                                {
                                    Configuracion.GuardarError($"throw in Styles DataEntity Kardex Global " +
                                        $"Message:{e.Message} Source: {e.Source}");
                                }

                                IsSuccessRange4 = false;
                            }
                        }

                        progress.Add(Interlocked.Increment(ref CountStyle));

                        Application.Current.Dispatcher.Invoke(() =>
                            this.SetValueProgress(CountStyle, totalStyles));
                    }));

                    await Task.Run(() => items.GetTupleRangeImportsTot().AsParallel().ForAll(x =>
                    {
                        bool IsSuccessRange5 = false;
                        Excel.Range range;

                        while (!CancelTokenGlobal.Token.IsCancellationRequested && !IsSuccessRange5)
                        {
                            try
                            {
                                // Only Item2, the closing row of each entry, is styled. The block
                                // E:H is one column wider than the initial-inventory block because
                                // it includes the Almacén column.
                                range = items.Worksheet.Range[$"E{x.Item2}:H{x.Item2},J{x.Item2}:L{x.Item2}"];

                                if (range != null)
                                {
                                    range.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                                    range.Font.Bold = true;
                                    IsSuccessRange5 = true;
                                }
                                else
                                {
                                    throw new COMException($"No fue posible generar rango E{x.Item2}:H{x.Item2},J{x.Item2}:L{x.Item2}");
                                }
                            }
                            catch (COMException e)
                            {
                                lock (lockErrorSaveImportsTotEntity)
                                {
                                    Configuracion.GuardarError($"throw in Styles ImportsTotEntity Kardex Global " +
                                    $"Message:{e.Message} Source: {e.Source}");
                                }

                                IsSuccessRange5 = false;
                            }
                        }

                        progress.Add(Interlocked.Increment(ref CountStyle));

                        Application.Current.Dispatcher.Invoke(() =>
                                this.SetValueProgress(CountStyle, totalStyles));
                    }));

                    await Task.Run(() => items.GetTupleRangeCharact().AsParallel().ForAll(x =>
                    {
                        bool IsSuccessRange6 = false;
                        Excel.Range range;

                        while (!CancelTokenGlobal.Token.IsCancellationRequested && !IsSuccessRange6)
                        {
                            try
                            {
                                // Characteristic rows in A:C get italic 8-point text, which sets
                                // them apart from the bold entity titles in the same columns.
                                range = items.Worksheet.Range[$"A{x.Item1}:C{x.Item2}"];

                                if (range != null)
                                {
                                    range.Font.Italic = true;
                                    range.Font.Size = 8;
                                    IsSuccessRange6 = true;
                                }
                                else
                                {
                                    throw new COMException($"No fue posible generar rango A{x.Item1}:C{x.Item2}");
                                }
                            }
                            catch (COMException e)
                            {
                                lock (lockErrorSaveCharact)
                                {
                                    Configuracion.GuardarError($"throw in Styles character Kardex Global " +
                                    $"Message:{e.Message} Source: {e.Source}");
                                }

                                IsSuccessRange6 = false;
                            }
                        }

                        progress.Add(Interlocked.Increment(ref CountStyle));

                        Application.Current.Dispatcher.Invoke(() =>
                            this.SetValueProgress(CountStyle, totalStyles));
                    }));
                }

                // AutoFit runs after all styling is done so that column widths reflect the final
                // bold and resized fonts.
                await Task.Run(() =>
                {
                    foreach (var items in worksheetPropertiesList)
                    {
                        #region Auto Resize Columns

                        items.Worksheet.Columns.AutoFit();

                        #endregion
                    }
                }, CancelTokenGlobal.Token);
            }
            catch (Exception ex) { throw ex; }
        }
    }
}
