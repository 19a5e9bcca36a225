/*
 * Builds an inventory report as an Excel workbook through Office interop and saves it to a given
 * path. GenerateReport starts Excel and turns the selected product and warehouse ranges, dates,
 * classification and product state into a FilterReport. It loads inventory rows and their series
 * through CsdkComercial, then hands the list to the sheet builder for the global or the per-store
 * layout. GenerateReportGlobalAsync writes the title block and two-level column headers on the
 * first sheet, records the resulting column positions in WorksheetProperties, and then runs the
 * instance's paint, processing and formatting steps in a fixed order. The Excel application and
 * workbook are shared through the app and wb members, so the builder only works after
 * GenerateReport has created them.
 */
using System;
using System.Collections.Generic;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain.Utilities;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.Windows;
using Tablero_Comercial.Domain.ViewModelsBase;
using SDKCONTPAQ.Comercial;
using System.Threading.Tasks;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using Tablero_Comercial.Properties;
using Microsoft.Office.Interop.Excel;
using System.Collections.Concurrent;
using System.Windows.Input;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    /// <summary>
    /// Clase ViewModel Inventario Global
    /// </summary>
    internal partial class InventoryReportViewModel : ProductViewModelBase
    {
        /// <summary>
        /// Metodo Asincrono que genera reporte para Inventario Global
        /// </summary>
        /// <param name="IsChecked_ProductState_All">Parametro que indica si se incluyen todos</param>
        /// <param name="IsChecked_ProductState_ActiveProduct">Parametro que indica si solo se incluyen Activos</param>
        /// <param name="IsChecked_ProductState_InactiveProduct">Parametro que indica si solo se incluyen Inactivo</param>
        /// <param name="path">Ruta en la que se guarda el reporte</param>
        internal async Task GenerateReport(bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, bool IsChecked_InventoryType_Global, bool IsChecked_InventoryType_Store, ProductPrint ProductPrintItem, string path)
        {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;

            //Se crea un libro en excel
            app = new Microsoft.Office.Interop.Excel.Application();
            // The Excel application is created just before this try, so the finally below runs
            // only once there is an instance to quit. A failure in Workbooks.Add or any later step
            // still reaches it.
            try
            {
            // Workbooks.Add with Type.Missing creates a workbook with Excel's default sheets. All
            // later writing and activation targets Worksheets[1] of this workbook.
            wb = app.Workbooks.Add(Type.Missing);

            //Se declara la página de Excel
            var rowStart = 8;

            //Se declara la entidad de lista de Series por Productos
            List<ProductInventory> ListProductInventory = new List<ProductInventory>();
            // The product and warehouse ranges are read from the initial and final selections of
            // both search contexts, so those selections are dereferenced here and must be set
            // before the report is requested. The date range and classifier array come from
            // members of the view model.
            var Filter = new FilterReport() { InitialCode = this.SearchAproxProductContext.SearchSelectInitial.Code, FinalCode = this.SearchAproxProductContext.SearchSelectFinal.Code, InitialWareHouse = this.SearchAproxStoreContext.SearchSelectInitial.Code, FinalWareHouse = this.SearchAproxStoreContext.SearchSelectFinal.Code, InitialDate = InitialDate, FinalDate = FinalDate, ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, true) };

            // The checks run in priority order, so with All set the active and inactive flags are
            // ignored. With none set, ProductStatus keeps whatever value FilterReport gives it on
            // construction.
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

            //Se indican los parametros de la Barra de Progreso
            IsIndeterminate = true;
            ValueProgress = 0;
            // CountTask only feeds the step counter in this label: a global report shows "Proceso
            // 1 / 9" and any other report shows "Proceso 1 / 6".
            var CountTask = IsChecked_InventoryType_Global ? 9 : 6;
            DescriptionLabelProgress = $"Proceso 1 / {CountTask} Consultando Base de Datos";
            VisibilityProgress = Visibility.Visible;

            #region Se optienen las series

            // The global and store reports differ only in the inventory query and the sheet
            // builder. When neither flag is set, no data is loaded and the workbook is saved as
            // Excel created it.
            if (IsChecked_InventoryType_Global)
            {
                // The lambda assigns a fresh list to the captured local, and that list is what
                // reaches GenerateReportGlobalAsync after the await. A failure in the inventory
                // query is not caught in here and leaves through the outer finally, which quits
                // Excel. If CancelTokenGlobal is already cancelled, Task.Run does not start the
                // work and the await throws.
                await Task.Run(async () =>
                {
                    ListProductInventory = new List<ProductInventory>();

                    //Se obtienen las disponibilidades de los productos
                    await Task.Run(async () => await CsdkComercial.BDGetListProductInventariesDB(ListProductInventory, Filter), CancelTokenGlobal.Token);

                    //Se obtienen las series del producto
                    var countCatch = 0;
                    // Both the success path and the catch leave the loop, so the body runs once. A
                    // failure while loading series is swallowed, and the report is built from the
                    // inventory list as it stands.
                    while (true)
                    {
                        try
                        {
                            await Task.Run(async () => await CsdkComercial.BDGetListSeriesByProductsDB(ListProductInventory, Filter), CancelTokenGlobal.Token);
                            break;
                        }
                        catch (Exception ex)
                        {
                            break;
                        }
                        finally
                        {
                            countCatch++;
                            // countCatch is 1 on that single pass, so the progress bar is always
                            // stopped and hidden at this point, whether or not the series query
                            // failed.
                            if (countCatch == 1)
                            {
                                IsIndeterminate = false;
                                VisibilityProgress = Visibility.Collapsed;
                            }
                        }
                    }
                }, CancelTokenGlobal.Token);

                // An exception while building the sheet hides the progress bar and is passed on,
                // so a partly written workbook is not saved to the path.
                try
                {
                    await GenerateReportGlobalAsync(ListProductInventory, rowStart, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, ProductPrintItem);
                }
                catch (Exception)
                {
                    IsIndeterminate = false;
                    VisibilityProgress = Visibility.Collapsed;
                    // A bare throw keeps the original stack trace, and the outer finally still
                    // quits Excel.
                    throw;
                }
            }

            #endregion

            else if (IsChecked_InventoryType_Store)
            {
                // This follows the same sequence as the global branch, but availability rows come
                // from BDGetListProductAvailableDB and the list goes to the store sheet builder. A
                // build failure is handled the same way: the bar is hidden and the exception is
                // rethrown before SaveAs.
                await Task.Run(async () =>
                {
                    ListProductInventory = new List<ProductInventory>();

                    //Se obtienen las disponibilidades de los productos
                    await Task.Run(async () => await CsdkComercial.BDGetListProductAvailableDB(ListProductInventory, Filter), CancelTokenGlobal.Token);

                    //Se obtienen las series del producto
                    var countCatch = 0;
                    while (true)
                    {
                        try
                        {
                            await Task.Run(async () => await CsdkComercial.BDGetListSeriesByProductsDB(ListProductInventory, Filter), CancelTokenGlobal.Token);
                            break;
                        }
                        catch (Exception ex)
                        {
                            break;
                        }
                        finally
                        {
                            countCatch++;
                            if (countCatch == 1)
                            {
                                IsIndeterminate = false;
                                VisibilityProgress = Visibility.Collapsed;
                            }
                        }
                    }
                }, CancelTokenGlobal.Token);

                try
                {
                    await GenerateReportStoreAsync(ListProductInventory, rowStart, IsChecked_ProductState_All, IsChecked_ProductState_ActiveProduct, IsChecked_ProductState_InactiveProduct, ProductPrintItem);
                }
                catch (Exception)
                {
                    IsIndeterminate = false;
                    VisibilityProgress = Visibility.Collapsed;
                    throw;
                }
            }

            // The first sheet is activated before saving so it is the sheet shown when the file
            // opens. SaveAs then writes to path with access mode xlNoChange, and Close(true)
            // closes the workbook.
            wb.Activate();
            ((Worksheet)wb.Worksheets[1]).Activate();

            //Se genera el reporte de Excel
            ((_Workbook)wb).SaveAs(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            ((_Workbook)wb).Close(true, Type.Missing, Type.Missing);
            }
            finally
            {
            // Quits the Excel instance started above, also when a step fails. Without this the
            // Excel process would stay running.
            app.DisplayAlerts = false;
            app.Quit();
            }

            await Task.FromResult(Task.CompletedTask);
        }

        /// <summary>
        /// Fills the first sheet of wb for the global report, then runs the shared painting and
        /// formatting steps; app and wb must already exist. WSpList is reset to a single entry for
        /// sheet 1, whose column positions come from GetWorkSheetParams. The steps at the end take
        /// no arguments and run as header paint, column paint, sheet processing and range
        /// formatting. Errors in the second header block are shown in a message box instead of
        /// being passed up.
        /// </summary>
        internal async Task GenerateReportGlobalAsync(List<ProductInventory> ListProductInventory, int RowInitialValues, bool IsChecked_ProductState_All, bool IsChecked_ProductState_ActiveProduct, bool IsChecked_ProductState_InactiveProduct, ProductPrint ProductPrintItem)
        {
            //Se declara la lista de worksheets
            WSpList = new List<WorksheetProperties>();
            // The list is stored on the instance rather than passed on, because the paint and
            // processing calls below take no arguments.
            this.ListProductInventory = ListProductInventory;

            // These are preset to the positions GetWorkSheetParams computes anyway. The first four
            // header names give 4, and the four unit columns after them give 8.
            columnInvIniUnit = 4;
            columnInvIniImport = 8;

            // GetWorkSheetParams writes the title block and column headers to sheet 1. It returns
            // properties with ColumnLote 12, ColumnSeries 14, ColumnPetition 15,
            // ColumnExchangeRate 20 and Columns 21, and this is the only entry in WSpList.
            WSpList.Add(await GetWorkSheetParams(new WorksheetProperties(), wb.Worksheets[1]));

            //Se declaran las pruebas de tiempo
            var stopwatch = Stopwatch.StartNew();

            //Se indican los parametros de la Barra de Progreso
            ValueProgress = 0;
            DescriptionLabelProgress = $"Proceso 3 / 6 Procesamiento de Datos";
            IsIndeterminate = false;

            #region Código de generación reporte Excel

            // Writes the same title block and column headers to sheet 1 again, over what
            // GetWorkSheetParams wrote, with the same layout and values apart from DTGeneration.
            // The WorksheetProperties built here stays local and is not added to WSpList.
            await Task.Run(async () =>
            {
                //Se agregan los datos a las propiedades de la Hoja de excel
                WorksheetProperties WSpParam = new WorksheetProperties
                {
                    Worksheet = wb.Worksheets[1],
                    RowInitialValues = RowInitialValues,
                    RowIteration = RowInitialValues
                };

                var countCatch = 0;
                // The body runs once, breaking after the headers are written and also after an
                // error. On error a warning box is shown and the method carries on with the paint
                // steps, so GenerateReport's catch never sees that exception.
                while (true)
                {
                    try
                    {
                        // An empty initial code prints "(Ninguno)" and an empty final code prints
                        // nothing. With codes A01 and B99 the second label reads "Del Producto:
                        // A01 Al: B99".
                        var ProductIni = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectInitial.Code) ? "(Ninguno)" : SearchAproxProductContext.SearchSelectInitial.Code;

                        var ProductFin = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectFinal.Code) ? "" : $"Al: {SearchAproxProductContext.SearchSelectFinal.Code}";

                        // The title block spans columns 1 to 10. The nested conditional gives All
                        // priority over Active and Inactive and leaves the title empty when no
                        // state is set.
                        var ParamsHeader = new ParamsHeaderExportWorksheet()
                        {
                            Workbook = wb,
                            Worksheet = WSpParam.Worksheet,
                            FirstColumn = 1,
                            LastColumn = 10,
                            SystemName = RuntimeEnvironment.SystemName,
                            SystemVersion = RuntimeEnvironment.Version,
                            DTGeneration = DateTime.Now,
                            Company = Settings.Default.CompanyName,
                            ExportTitle = IsChecked_ProductState_All ? "Reporte de Inventario Global Todos los Productos" : IsChecked_ProductState_ActiveProduct ? "Reporte de Inventario Global Productos Activos" : IsChecked_ProductState_InactiveProduct ? "Reporte de Inventario Global Productos Inactivos" : "",
                            DescriptionLabel1 = $"Del {InitialDate:dd/MM/yyyy} Al {FinalDate:dd/MM/yyyy}",
                            DescriptionLabel2 = $"Del Producto: {ProductIni} {ProductFin}",
                        };

                        Headers.HeaderExportWorksheetBy(ParamsHeader);

                        //Se declaran los headers de la hoja de excel
                        #region Headers
                        var columnHeaders = new List<Object>()
                    {
                        "Producto",
                        "Nombre",
                        "UM",
                        "Inventario Inicial",
                    };

                        // Count is 4 here, the 1-based column of the first "Inventario Inicial",
                        // where the "En Unidades" group header starts.
                        columnInvIniUnit = columnHeaders.Count;

                        columnHeaders.Add("Entradas");
                        columnHeaders.Add("Salidas");
                        columnHeaders.Add("Existencia");
                        columnHeaders.Add("Inventario Inicial");

                        // Count is 8 here, the column of the second "Inventario Inicial", where
                        // the "En Importes" group starts.
                        columnInvIniImport = columnHeaders.Count;

                        columnHeaders.Add("Entradas");
                        columnHeaders.Add("Salidas");
                        columnHeaders.Add("Inventario Final");

                        columnHeaders.Add("Lote");
                        // Each index is read right after its name is added, so it is that header's
                        // 1-based column: Lote 12, Series 14, Pedimentos 15, Tipo de cambio 20.
                        WSpParam.ColumnLote = columnHeaders.Count;
                        columnHeaders.Add("Fecha de caducidad");

                        columnHeaders.Add("Series");
                        WSpParam.ColumnSeries = columnHeaders.Count;

                        columnHeaders.Add("Pedimentos");
                        WSpParam.ColumnPetition = columnHeaders.Count;
                        columnHeaders.Add("Fecha Pedimento");
                        columnHeaders.Add("Numero Aduana");
                        columnHeaders.Add("Aduana");
                        columnHeaders.Add("Clave SAT");
                        columnHeaders.Add("Tipo de cambio");
                        WSpParam.ColumnExchangeRate = columnHeaders.Count;

                        columnHeaders.Add("Estado de Serie");

                        // The table is 21 columns wide, ending with "Estado de Serie".
                        WSpParam.Columns = columnHeaders.Count;

                        // Group headers sit on row RowInitialValues - 2, which is row 6 for start
                        // row 8. Each spans 4 columns, covering columns 4-7 and 8-11 above the
                        // column names.
                        Headers.SpecialExtraColumnsHeadersBy(wb, WSpParam.Worksheet, (uint)WSpParam.RowInitialValues - 2, new SpecialHeaderDefinition[]
                        {
                        new SpecialHeaderDefinition{Value="En Unidades", LeftColumn=(uint)columnInvIniUnit, ColumnSpan=4, InteriorCellColor=System.Drawing.Color.Red, FontColor=System.Drawing.Color.White},
                        new SpecialHeaderDefinition{Value="En Importes (Costo Histórico)", LeftColumn=(uint)columnInvIniImport, ColumnSpan=4, InteriorCellColor=System.Drawing.Color.Red, FontColor=System.Drawing.Color.White}
                        });

                        // Column names go on row RowInitialValues - 1, starting at column 1. Data
                        // therefore begins at RowInitialValues, the same value RowIteration starts
                        // from.
                        var ParamsHeaderColumns = new ParamsHeaderColumnsWorksheet()
                        {
                            Workbook = wb,
                            Worksheet = WSpParam.Worksheet,
                            ColumnHeaders = columnHeaders.ToArray(),
                            Row = (uint)(WSpParam.RowInitialValues - 1),
                            LeftColumn = 1,
                            IsWithAutoFilter = false,
                            InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                            FontColor = RuntimeEnvironment.FontColorHeaders
                        };

                        Headers.HeaderColumnsWorksheetBy(ParamsHeaderColumns);

                        #endregion

                        break;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Se genero un error al cargar los datos de la consulta.", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    }
                    finally
                    {
                        countCatch++;
                    }
                }
            }, CancelTokenGlobal.Token);

            #endregion

            //Se finalizan las pruebas de control de tiempo
            System.Console.WriteLine("Duración Procesamiento:" + stopwatch.ElapsedMilliseconds.ToString("N0"));

            //Se habilita la barra de procesos
            IsIndeterminate = true;

            //Se pinta el espacio de los headers del libro de excel
            await PaintWorkSheetHeaderBy();

            //Se pintan las columnas de los datos del libro de excel
            await PaintWorkSheetColumnBy();

            //Se procesan las hojas del libro de excel
            await ProcessWorkSheetsBy();

            //Se indica el avance de la barra de procesos
            IsIndeterminate = false;

            //Se aplica el color y formato a las celdas en el libro de excel
            await CharacteristicsRangesBy();

            //Se finaliza la barra de procesos
            VisibilityProgress = Visibility.Collapsed;

            // Método Asincrono que obtiene las propiedades de la hoja de cálculo
            // WSpParam: Propiedades de la hoja de cálculo
            // wsAdd: Hoja de cálculo
            // Retorna las propiedades de la hoja de cálculo
            async Task<WorksheetProperties> GetWorkSheetParams(WorksheetProperties WSpParam, Worksheet wsAdd)
            {
                // Row 8 from the caller becomes both the first data row and the starting value of
                // RowIteration.
                WSpParam.Worksheet = wsAdd;
                WSpParam.RowInitialValues = RowInitialValues;
                WSpParam.RowIteration = RowInitialValues;

                //Se declaran las variables return
                var ProductIni = string.Empty;
                var ProductFin = string.Empty;

                //Se agregan los nombres del encabezado
                await Task.Run(() =>
                {
                    ProductIni = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectInitial.Code) ? "(Ninguno)" : SearchAproxProductContext.SearchSelectInitial.Code;
                    ProductFin = string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectFinal.Code) ? "" : $"Al: {SearchAproxProductContext.SearchSelectFinal.Code}";

                    var ParamsHeader = new ParamsHeaderExportWorksheet()
                    {
                        Workbook = wb,
                        Worksheet = WSpParam.Worksheet,
                        FirstColumn = 1,
                        LastColumn = 10,
                        SystemName = RuntimeEnvironment.SystemName,
                        SystemVersion = RuntimeEnvironment.Version,
                        DTGeneration = DateTime.Now,
                        Company = Settings.Default.CompanyName,
                        ExportTitle = IsChecked_ProductState_All ? "Reporte de Inventario Global Todos los Productos" : IsChecked_ProductState_ActiveProduct ? "Reporte de Inventario Global Productos Activos" : IsChecked_ProductState_InactiveProduct ? "Reporte de Inventario Global Productos Inactivos" : "",
                        DescriptionLabel1 = $"Del {InitialDate:dd/MM/yyyy} Al {FinalDate:dd/MM/yyyy}",
                        DescriptionLabel2 = $"Del Producto: {ProductIni} {ProductFin}",
                    };

                    Headers.HeaderExportWorksheetBy(ParamsHeader);
                });

                //Se declaran los headers de las columnas en el libro de excel
                await Task.Run(() =>
                {
                    #region Headers de columnas

                    // The stored indexes match the written positions only because Count is read
                    // after each Add. Inserting a name earlier in the list shifts every index
                    // after it, and the preset 4 and 8 in the caller would no longer match.
                    var columnHeaders = new List<Object>()
                    {
                        "Producto",
                        "Nombre",
                        "UM",
                        "Inventario Inicial",
                    };

                    // This sets the instance members, not locals, so columnInvIniUnit and
                    // columnInvIniImport hold 4 and 8 from here on.
                    columnInvIniUnit = columnHeaders.Count;

                    columnHeaders.Add("Entradas");
                    columnHeaders.Add("Salidas");
                    columnHeaders.Add("Existencia");
                    columnHeaders.Add("Inventario Inicial");

                    columnInvIniImport = columnHeaders.Count;

                    columnHeaders.Add("Entradas");
                    columnHeaders.Add("Salidas");
                    columnHeaders.Add("Inventario Final");

                    columnHeaders.Add("Lote");
                    WSpParam.ColumnLote = columnHeaders.Count;
                    columnHeaders.Add("Fecha de caducidad");

                    columnHeaders.Add("Series");
                    WSpParam.ColumnSeries = columnHeaders.Count;

                    columnHeaders.Add("Pedimentos");
                    WSpParam.ColumnPetition = columnHeaders.Count;
                    columnHeaders.Add("Fecha Pedimento");
                    columnHeaders.Add("Numero Aduana");
                    columnHeaders.Add("Aduana");
                    columnHeaders.Add("Clave SAT");
                    columnHeaders.Add("Tipo de cambio");
                    WSpParam.ColumnExchangeRate = columnHeaders.Count;

                    columnHeaders.Add("Estado de Serie");

                    WSpParam.Columns = columnHeaders.Count;

                    Headers.SpecialExtraColumnsHeadersBy(wb, WSpParam.Worksheet, (uint)WSpParam.RowInitialValues - 2, new SpecialHeaderDefinition[]
                    {
                        new SpecialHeaderDefinition{Value="En Unidades", LeftColumn=(uint)columnInvIniUnit, ColumnSpan=4, InteriorCellColor=System.Drawing.Color.Red, FontColor=System.Drawing.Color.White},
                        new SpecialHeaderDefinition{Value="En Importes (Costo Histórico)", LeftColumn=(uint)columnInvIniImport, ColumnSpan=4, InteriorCellColor=System.Drawing.Color.Red, FontColor=System.Drawing.Color.White}
                    });

                    var ParamsHeaderColumns = new ParamsHeaderColumnsWorksheet()
                    {
                        Workbook = wb,
                        Worksheet = WSpParam.Worksheet,
                        ColumnHeaders = columnHeaders.ToArray(),
                        Row = (uint)(WSpParam.RowInitialValues - 1),
                        LeftColumn = 1,
                        IsWithAutoFilter = false,
                        InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                        FontColor = RuntimeEnvironment.FontColorHeaders
                    };

                    Headers.HeaderColumnsWorksheetBy(ParamsHeaderColumns);

                    #endregion
                });

                // Task.FromResult wraps the already filled properties, so the await returns
                // WSpParam at once.
                return await Task.FromResult(WSpParam);
            }
        }
    }
}
