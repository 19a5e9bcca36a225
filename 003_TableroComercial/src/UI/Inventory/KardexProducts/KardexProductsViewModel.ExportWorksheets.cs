/*
 * Builds the kardex export in an Excel workbook. ExportWorksheets, on a pool thread, resets the
 * sheet list to one sheet and writes the report and column headers. It then turns ListKardex into
 * row arrays through ValueRows and GenerateWorkSheetBy, writes each sheet's rows with one range
 * assignment, and applies borders and bold through StylesCharacters. Series and customs records
 * are buffered per movement, so each document's detail rows form one block whose span is recorded
 * for bolding. RowIteration (the next sheet row), ListOfArraysRows, CoordinatesCharact and WSpList
 * carry data between these steps, so they must run in this order, and the global cancellation
 * token stops both the row loop and the retrying style passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Properties;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using Application = System.Windows.Application;
using RuntimeEnvironment = Tablero_Comercial.Domain.RuntimeEnvironment;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    internal partial class KardexProductsViewModel : Domain.ViewModelsBase.ProductViewModelBase
    {
        /// <summary>
        /// Sheets of the export that need the series, customs or lot columns.
        /// </summary>
        int TotalSubPages;

        /// <summary>
        /// Sheets of the export, whose rows the styles count.
        /// </summary>
        IEnumerable<WorksheetProperties> WorkSheetsProperties => WSpList;

        /// <summary>
        /// True once the queried rows are all on their sheets: the insertion releases the rows of
        /// every sheet it writes.
        /// </summary>
        bool isNoDataOnDataQueries => WSpList.All(x => x.ListOfArraysRows == null);

        /// <summary>
        /// Makes WSpParam the only sheet of the export (the workbook's first sheet when it has none)
        /// with its values, and the row cursor, starting at RowInitialValues.
        /// </summary>
        Task FillWorksheetProperties(WorksheetProperties WSpParam)
        {
            WSpParam.Worksheet ??= (Worksheet)wb.Worksheets[1];
            // Both the sheet's data start and its cursor take the shared RowInitialValues, so the
            // range written later in ExportWorksheets starts at that row.
            WSpParam.RowInitialValues = WSpParam.RowIteration = RowInitialValues;
            // Clearing first drops every sheet of an earlier export, so the insertion and style
            // passes see only WSpParam.
            WSpList.Clear();
            WSpList.Add(WSpParam);
            // Setting RowInitialTitles from the same value as the sheet's RowInitialValues is what
            // lets GenerateWorkSheetBy treat this sheet as the first one when the row limit is
            // reached.
            RowIteration = RowInitialTitles = RowInitialValues;
            // The work is done synchronously; the returned Task only lets ExportWorksheets keep it
            // in its task list.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the report header, the two group captions and the column titles of a sheet, and
        /// records the 1-based column numbers that later steps use. The captions go two rows above
        /// RowInitialValues and the titles one row above, so those rows must be free.
        /// </summary>
        void HeaderColumns(WorksheetProperties WSpParam)
        {
            // All Excel and view-model access here runs through the dispatcher, so the calling
            // worker thread blocks until the headers exist.
            Application.Current.Dispatcher.Invoke(delegate
            {
                ParamsHeaderExportWorksheet ExHPs = new ParamsHeaderExportWorksheet();

                ExHPs.Workbook = wb;
                ExHPs.Worksheet = WSpParam.Worksheet;
                ExHPs.FirstColumn = 1;
                // The report header spans columns 1 to 10 only; the column titles below reach
                // further.
                ExHPs.LastColumn = 10;
                ExHPs.SystemName = RuntimeEnvironment.SystemName;
                ExHPs.SystemVersion = RuntimeEnvironment.Version;
                ExHPs.DTGeneration = DateTime.Now;
                ExHPs.Company = Settings.Default.CompanyName;
                // The title follows the first product-state option found checked, in the order
                // all, active, inactive; if none is checked the title is empty.
                ExHPs.ExportTitle = IsChecked_ProductState_All ? "Kardex por Almacén Todos los Productos" : IsChecked_ProductState_ActiveProduct ? "Kardex por Almacén Productos Activos" : IsChecked_ProductState_InactiveProduct ? "Kardex por Almacén Productos Inactivos" : "";
                ExHPs.DescriptionLabel1 = string.Format("Del {0:dd/MM/yyyy} Al {1:dd/MM/yyyy}", InitialDate, FinalDate);
                ExHPs.DescriptionLabel2 = string.Format("Del Producto: {0} {1}   Del Almacén: {2} {3}", ProductIni, ProductFin, StoreIni, StoreFin);

                Headers.HeaderExportWorksheetBy(ExHPs);

                // Each index below is taken right after its title is added, so it is that title's
                // 1-based column: this first Entradas is column 6 (F).
                List<dynamic> cHeaders = new List<dynamic>() { "Fecha", "Serie", "Folio", "Concepto", "Almacén", "Entradas" };
                columnInUnits = Convert.ToInt32(cHeaders.Count);

                cHeaders.Add("Salidas");
                cHeaders.Add("Existencia");
                cHeaders.Add("Costo");

                cHeaders.Add("Entradas");
                // The second Entradas lands at column 10 (J), after Salidas 7, Existencia 8 and
                // Costo 9.
                columnInImports = Convert.ToInt32(cHeaders.Count);

                cHeaders.Add("Salidas");
                cHeaders.Add("Costo Total");

                cHeaders.Add("Lote");
                // Lote is column 13 (M); Fecha de Caducidad follows at 14.
                WSpParam.ColumnLote = Convert.ToInt32(cHeaders.Count);
                cHeaders.Add("Fecha de Caducidad");

                cHeaders.Add("Serie");
                // This Serie is column 15, and Pedimentos, next, is column 16.
                WSpParam.ColumnSeries = Convert.ToInt32(cHeaders.Count);

                cHeaders.Add("Pedimentos");
                WSpParam.ColumnPetition = Convert.ToInt32(cHeaders.Count);

                cHeaders.Add("Fecha Pedimento");
                cHeaders.Add("Numero Aduana");
                cHeaders.Add("Aduana");
                cHeaders.Add("Clave SAT");
                cHeaders.Add("Tipo de cambio");
                // Tipo de cambio is the last title, column 21, so ColumnExchangeRate and Columns
                // both end up 21 (column U).
                WSpParam.ColumnExchangeRate = Convert.ToInt32(cHeaders.Count);

                // Columns sizes the insertion array and names its last column, so a title added
                // after this line would not be written with the data.
                WSpParam.Columns = Convert.ToInt32(cHeaders.Count);

                // The group captions go two rows above the data: En Unidades covers F to H and En
                // Importes covers J to L, three columns from each recorded start.
                Headers.SpecialExtraColumnsHeadersBy(wb, WSpParam.Worksheet, (uint)(WSpParam.RowInitialValues - 2),
                new SpecialHeaderDefinition
                {
                    Value = "En Unidades",
                    LeftColumn = (uint)this.columnInUnits,
                    ColumnSpan = 3,
                    InteriorCellColor = System.Drawing.Color.Red,
                    FontColor = System.Drawing.Color.White,
                },
                new SpecialHeaderDefinition { Value = "En Importes (Costo Histórico)", 
                    LeftColumn = (uint)this.columnInImports,
                    ColumnSpan = 3,
                    InteriorCellColor = System.Drawing.Color.Red,
                    FontColor = System.Drawing.Color.White });
                // The titles sit on the row just above RowInitialValues, starting at column A,
                // with no auto filter.
                var configExcel =
                    new ParamsHeaderColumnsWorksheet
                    {
                        Workbook = wb,
                        Worksheet = WSpParam.Worksheet,
                        ColumnHeaders = cHeaders.ToArray(),
                        Row = (uint)(WSpParam.RowInitialValues - 1),
                        LeftColumn = 1,
                        IsWithAutoFilter = false,
                        InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                        FontColor = RuntimeEnvironment.FontColorHeaders
                    };
                Headers.HeaderColumnsWorksheetBy(configExcel);
            });
        }
        /// <summary>
        /// Sets the indeterminate flag and the progress label in one call, directly rather than
        /// through the dispatcher.
        /// </summary>
        void RestorePreviewProgress(bool previewIndeterminate, string previewLabel)
        {
            IsIndeterminate = previewIndeterminate;
            DescriptionLabelProgress = previewLabel;
        }
        /// <summary>
        /// Walks ListKardex in runs of consecutive records that share product key, store and
        /// existence control, and hands each run to GenerateWorkSheetBy. Records of one product and
        /// store that are not adjacent form separate runs. The list must hold at least one record;
        /// ExportWorksheets checks this before calling.
        /// </summary>
        async Task ValueRows(List<Kardex> ListKardex)
        {
            stopwatch = new Stopwatch();
            // One entry for each product and store pair found in the list, as the pair type's
            // equality groups them.
            Product.Figures.ProductsAndStoresOfKardex[] GroupsEntry = ListKardex.GroupBy(x => new Product.Figures.ProductsAndStoresOfKardex(x.IdProduct, x.Idstore)).Select(x => new Product.Figures.ProductsAndStoresOfKardex(x.Key.IdProduct, x.Key.IdStore)).ToArray();
            // Queries the existence of every pair as of the first record's InitialDate, off the
            // calling thread.
            Dictionary<Product.Figures.ProductsAndStoresOfKardex, double> DicExistenceOfEntryGroups = await Task.Run(async () => await Product.Figures.GetExistenceOfInputMovements(GroupsEntry, ListKardex[0].InitialDate));

            Application.Current.Dispatcher.Invoke(() =>
            {
                ValueProgress = 0;
                DescriptionLabelProgress = "Proceso 2 / 10 Procesamiento de Datos";
                IsIndeterminate = false;
            });
            // IndexGE is the position in ListKardex where the next run starts; -1 ends the loop.
            int IndexGE = 0;

            stopwatch.Start();
            while (IndexGE != -1 && !CancelTokenGlobal.Token.IsCancellationRequested)
            {
                List<Kardex> groupWareHouse;
                // Past the end there is no run left, and a null group makes GenerateWorkSheetBy
                // return -1, which ends the loop.
                if (IndexGE >= ListKardex.Count)
                {
                    groupWareHouse = null;
                }
                else
                {
                    // The run is the tail of the list from IndexGE, cut by TakeUntil at the first
                    // record whose product key, store or existence control differs from the record
                    // at IndexGE.
                    groupWareHouse = ListKardex.GetRange(IndexGE, ListKardex.Count - IndexGE)
                    .TakeUntil(x => x.ProductKey != ListKardex[IndexGE].ProductKey ||
                                             x.IdStore != ListKardex[IndexGE].IdStore ||
                                             x.ExistenceControl != ListKardex[IndexGE].ExistenceControl).ToList();
                }

                // GenerateWorkSheetBy advances the index by one for each record it walks, so a
                // normal return points at the first record after the run.
                var result = GenerateWorkSheetBy(groupWareHouse, IndexGE);

                // A group that reaches the row limit (a new sheet is required) also ends the loop.
                IndexGE = result.EndRows ? -1 : result.IndexGE;
            }
            stopwatch.Stop();
            Console.WriteLine("Duración de Fetch de Datos:" + stopwatch.ElapsedMilliseconds.ToString("N0"));
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The progress display is hidden after the loop, whether it ended at the list end,
                // at the row limit or on cancellation.
                VisibilityProgress = System.Windows.Visibility.Collapsed;
            });
        }
        /// <summary>
        /// Merges column needs into the last sheet of WSpList with OR, so a flag, once set, stays
        /// set for that sheet.
        /// </summary>
        void SetRequiresColumns((bool Series, bool Petition, bool Lote) RequiresColumns)
        {
            WSpList[WSpList.Count - 1].RequireSeries |= RequiresColumns.Series;
            WSpList[WSpList.Count - 1].RequirePedimentos |= RequiresColumns.Petition;
            WSpList[WSpList.Count - 1].RequireLotes |= RequiresColumns.Lote;
        }
        (bool hasData, bool HasException, bool EndRows, int IndexGE, (bool Series, bool Petition, bool Lote) RequiresColumns) GenerateWorkSheetBy(List<Kardex> GroupWareHouse, int IndexGE)
        {
            // Appends the rows of one run to ListOfArraysRows from row RowIteration on, and
            // returns whether the run had data, whether it hit the row limit and where the next
            // run starts. FlagWorksheet never changes, so any record with positive Units or
            // UnitsHiden counts as data.
            var FlagWorksheet = true;
            // A null or empty run returns index -1, which ends the loop in ValueRows.
            if (GroupWareHouse == null)
                return (false, false, false, -1, (false, false, false));
            if (GroupWareHouse.Count == 0)
                return (false, false, false, -1, (false, false, false));
            bool theWorksheetHasData = false;
            var RowIterationSaved = RowIteration; //Preserva la FilaSaved puede ser necesario borrar toda fila
            // This is the number of rows in ListOfArraysRows before this run, so RemoveRange from
            // this count drops exactly the rows this run added.
            var ControlOfRows = ListOfArraysRows.Count;
            int IndexTemp = IndexGE; //Iteracion Después de generada la hoja
            // First row of the open document block, or -1 when no series or customs document is
            // buffered.
            int RowInitialDcto = -1;
            int TempIndex = -1; //Desplazamiento de ficheros Kardex en caso de que sea necesario borrarlos
            (bool,bool,bool) RecordRequiresColumns = (false,false,false);
            // Row spans of this run's document blocks. They reach CoordinatesCharact only if the
            // run is kept, and StylesCharacters then bolds each span as columns A to L.
            List<(int, int)> LineColumnsAC = new List<(int, int)>();
            // Rows of the open document block, held back until the block closes and then added to
            // ListOfArraysRows.
            List<object[]> ListOfArraysTempRows = new List<object[]>();
            // IdMovent of the previous record, -1 before the first record, so detail rows of one
            // movement join the same block.
            int lastDocument = -1;
            foreach (Kardex record in GroupWareHouse)
            {
                // Observation-only records add no row, but they still update lastDocument and
                // IndexGE below.
                if (record.Type != (int)TypeDcto.OnlyObservation)
                {
                    // Series and customs records are buffered per movement, so each document row
                    // is followed by its detail rows.
                    if (record.ExistenceControl == (int)ExistenceControl.Series || record.ExistenceControl == (int)ExistenceControl.Pedimentos)
                    {
                        // For the same movement as the previous record, only another detail row is
                        // added to the buffer.
                        if (record.IdMovent == lastDocument)
                        {
                            OneRowKardex(record, ref ListOfArraysTempRows, ref RowIteration);
                        }
                        else
                        {
                            // No block is open yet, so this record opens the first block of the
                            // run.
                            if (RowInitialDcto == -1)
                            {
                                //En caso de iteraciones muy grandes 
                                //Control de limite de columnas o Filas no puede ser mayor a 1'048,576
                                //No puede ser mayor a 16,384 columnas
                                if (RowIteration >= 1000000)
                                {
                                    // At the row limit, the sheet set up by
                                    // FillWorksheetProperties passes this test, because
                                    // RowInitialTitles and its RowInitialValues come from the same
                                    // value. Any other last sheet returns HasException true and
                                    // index -1.
                                    if (WSpList[WSpList.Count - 1].RowInitialValues == RowInitialTitles)
                                    {
                                        // If the run has no data and only products with movement
                                        // are printed, the rows this run added are removed, the
                                        // cursor is restored and IndexGE is set back to the run's
                                        // first record.
                                        if (!theWorksheetHasData && IsCheked_PrintProduct_OnlyProductsWithMovement)
                                        {
                                            ListOfArraysRows.RemoveRange(ControlOfRows, ListOfArraysRows.Count - ControlOfRows);
                                            RowIteration = RowIterationSaved;
                                            IndexGE = IndexTemp;
                                        }
                                        else
                                        {
                                            // Otherwise the spans of the blocks closed so far stay
                                            // registered for bolding.
                                            CoordinatesCharact.AddRange(LineColumnsAC);
                                        }

                                        // EndRows true makes ValueRows stop, whatever index is
                                        // returned.
                                        return (theWorksheetHasData, false, true, IndexGE, RecordRequiresColumns);
                                    }
                                    else
                                    {
                                        return (theWorksheetHasData, true, true, -1, RecordRequiresColumns);
                                    }
                                }
                                OneRowPreparationOfDocumentKardex(record, RowIteration - 1, ref ListOfArraysTempRows, ref RowIteration);

                                // RowInitialDcto takes the cursor as the document row left it, and
                                // TempIndex takes the record's index, so a later stop at the limit
                                // can point back to this document.
                                RowInitialDcto = RowIteration;
                                TempIndex = IndexGE;
                                OneRowKardex(record, ref ListOfArraysTempRows, ref RowIteration);
                            }
                            else
                            {
                                // Same row-limit handling for a new document while another block
                                // is open. Here the returned index is TempIndex, the first record
                                // of the open document, and the buffered rows of that block are
                                // not flushed.
                                if (RowIteration >= 1000000)
                                {
                                    if (WSpList[WSpList.Count - 1].RowInitialValues == RowInitialTitles)
                                    {
                                        if (!theWorksheetHasData && IsCheked_PrintProduct_OnlyProductsWithMovement)
                                        {
                                            ListOfArraysRows.RemoveRange(ControlOfRows, ListOfArraysRows.Count - ControlOfRows);
                                            RowIteration = RowIterationSaved;
                                            IndexGE = IndexTemp;
                                        }
                                        else
                                        {
                                            CoordinatesCharact.AddRange(LineColumnsAC);
                                        }

                                        return (theWorksheetHasData, false, true, TempIndex, RecordRequiresColumns);
                                    }
                                    else
                                    {
                                        return (theWorksheetHasData, true, true, -1, RecordRequiresColumns);
                                    }
                                }
                                // Closing the previous block: its span runs from RowInitialDcto to
                                // the row before the cursor. If the block began at 12 and the
                                // cursor is 15, A12:L14 is bolded later.
                                LineColumnsAC.Add((RowInitialDcto, RowIteration - 1));
                                ListOfArraysRows.AddRange(ListOfArraysTempRows);

                                ListOfArraysTempRows = new List<object[]>();

                                // The new document row is given RowInitialDcto - 1, the row before
                                // the block just closed, not RowIteration - 1 as when the first
                                // block opens.
                                OneRowPreparationOfDocumentKardex(record, RowInitialDcto - 1, ref ListOfArraysTempRows, ref RowIteration);

                                RowInitialDcto = RowIteration;
                                TempIndex = IndexGE;
                                OneRowKardex(record, ref ListOfArraysTempRows, ref RowIteration);
                            }
                        }
                    }
                    else
                    {
                        // A plain record at the row limit first closes any open block, so that
                        // block's rows and span take part in the keep-or-roll-back choice below.
                        if (RowIteration >= 1000000)
                        {
                            if (RowInitialDcto != -1)
                            {
                                LineColumnsAC.Add((RowInitialDcto, RowIteration - 1));
                                RowInitialDcto = -1;
                                ListOfArraysRows.AddRange(ListOfArraysTempRows);
                                ListOfArraysTempRows = new List<object[]>();
                            }

                            if (WSpList[WSpList.Count - 1].RowInitialValues == RowInitialTitles)
                            {
                                if (!theWorksheetHasData && IsCheked_PrintProduct_OnlyProductsWithMovement)
                                {
                                    ListOfArraysRows.RemoveRange(ControlOfRows, ListOfArraysRows.Count - ControlOfRows);
                                    RowIteration = RowIterationSaved;
                                    IndexGE = IndexTemp;
                                }
                                else
                                {
                                    CoordinatesCharact.AddRange(LineColumnsAC);
                                }

                                return (theWorksheetHasData, false, true, IndexGE, RecordRequiresColumns);
                            }
                            else
                            {
                                return (theWorksheetHasData, true, true, -1, RecordRequiresColumns);
                            }
                        }
                        // A plain record that follows a buffered document closes that block first.
                        // Its own document row is appended after the buffer is flushed.
                        if (RowInitialDcto != -1)
                        {
                            LineColumnsAC.Add((RowInitialDcto, RowIteration - 1));
                            ListOfArraysRows.AddRange(ListOfArraysTempRows);
                            ListOfArraysTempRows = new List<object[]>();
                            // Written straight into ListOfArraysRows, after the flushed block, and
                            // given the row above that block.
                            OneRowDocumentKardex(record, RowInitialDcto - 1, ref ListOfArraysRows, ref RowIteration);
                            RowInitialDcto = -1;
                        }
                        else
                        {
                            // With no open block, the document row is given the row just above the
                            // cursor.
                            OneRowDocumentKardex(record, RowIteration - 1, ref ListOfArraysRows, ref RowIteration);
                        }
                        (bool Series, bool Petition, bool Lote) RecordRequiresColumnsTemp = ControllerOfColumnsRequires(record.ExistenceControl);
                        // Only records outside series and customs control add column needs here;
                        // the three flags are ORed across the run.
                        RecordRequiresColumns.Item1 |= RecordRequiresColumnsTemp.Item1;
                        RecordRequiresColumns.Item2 |= RecordRequiresColumnsTemp.Item2;
                        RecordRequiresColumns.Item3 |= RecordRequiresColumnsTemp.Item3;
                    }
                    // Positive units in either field mark the run as having data; a run whose
                    // records all have zero or negative units stays empty.
                    if (record.Units > 0 || record.UnitsHiden > 0)
                    {
                        theWorksheetHasData |= FlagWorksheet;
                    }
                }
                // Set for every record, observations included, so an observation with another
                // IdMovent makes the next series record open a new document.
                lastDocument = record.IdMovent;
                // Every record walked is counted, so on a normal return IndexGE is the input index
                // plus the run length.
                IndexGE++;
            }

            // A block still open at the end of the run is closed and flushed like any other.
            if (RowInitialDcto != -1)
            {
                LineColumnsAC.Add((RowInitialDcto, RowIteration - 1));
                RowInitialDcto = -1;
                ListOfArraysRows.AddRange(ListOfArraysTempRows);
                ListOfArraysTempRows = new List<object[]>();
            }
            // Keep-or-drop choice for the whole run. With data, or when all products are printed,
            // the spans are registered; otherwise the run's rows are removed and the cursor is
            // restored, so the product adds no rows.
            if (theWorksheetHasData)
            {
                CoordinatesCharact.AddRange(LineColumnsAC);
            }
            else if (IsCheked_PrintProduct_OnlyProductsWithMovement)
            {
                ListOfArraysRows.RemoveRange(ControlOfRows, ListOfArraysRows.Count - ControlOfRows);
                RowIteration = RowIterationSaved;
            }
            else
            {
                CoordinatesCharact.AddRange(LineColumnsAC);
            }
            // HasException and EndRows are false on this path, so ValueRows goes on from the
            // returned index.
            return (theWorksheetHasData, false, false, IndexGE, RecordRequiresColumns);
        }
        /// <summary>
        /// Builds and writes the whole export on a pool thread; the returned task faults when
        /// ListKardex is empty.
        /// </summary>
        Task ExportWorksheets(WorksheetProperties WSpParam)
        {
            return Task.Run(() =>
            {
                if (ListKardex.Count == 0)
                    throw new Exception("No hay datos consultados {DataQueries.Count = 0}");
                List<Task> TasksRows = new List<Task>();

                // FillWorksheetProperties finishes synchronously, so the sheet list is set before
                // the loop tests it.
                TasksRows.Add(FillWorksheetProperties(WSpParam));
                // The last step of the loop body sets every sheet's ListOfArraysRows to null, so
                // one completed pass ends the loop.
                while (!this.isNoDataOnDataQueries)
                {
                    #region Agrega filas de datos globales para generar la hoja
                    ValueProgress = 0;
                    // Headers come first, because they set Columns on WSpParam, which sizes the
                    // insertion array below.
                    HeaderColumns(WSpParam);
                    Task RowIteration = ValueRows(ListKardex);

                    // The blocking Wait keeps the insertion from starting before every row is
                    // built; it blocks this pool thread, not the UI thread.
                    RowIteration.Wait();
                    #endregion
                    #region Insertar DATOS a página
                    // Switches the progress to indeterminate on the UI thread and waits, so the
                    // label shows before the long Excel write.
                    Task TStyles = Task.Run(() => Application.Current.Dispatcher.Invoke(delegate
                        {
                            IsIndeterminate = true;
                            DescriptionLabelProgress = "Generando hoja con encabezados...";
                        }));

                    TStyles.Wait();
                    TasksRows.Clear();
                    Application.Current.Dispatcher.Invoke(() => DescriptionLabelProgress = "Proceso 3 / 10 Insertando Datos");
                    stopwatch.Reset();
                    stopwatch.Start();
                    // Sheet number shown in the error message, counting from 1.
                    var i = 1;
                    foreach (WorksheetProperties ItemWSProp in WSpList)
                    {
                        // One array row per buffered row and Columns columns; assigning a 2-D
                        // array to a range writes it in one COM call instead of cell by cell.
                        object[,] array = new object[ItemWSProp.ListOfArraysRows.Count, ItemWSProp.Columns];

                        for (int k = 0; k < array.GetLength(0); k++)
                        {
                            // Rows shorter than Columns leave the rest of the line null, which
                            // Excel writes as empty cells; longer rows are cut at Columns.
                            for (int j = 0; j < ItemWSProp.ListOfArraysRows[k].Length && j < ItemWSProp.Columns; j++)
                            {
                                array[k, j] = ItemWSProp.ListOfArraysRows[k][j];
                            }
                        }
                        var typeColumn = GetExcelColumnName(ItemWSProp.Columns);
                        try
                        {
                            // With RowInitialValues 8, 500 rows and Columns 21, this writes
                            // A8:U507, a range that matches the array exactly.
                            ItemWSProp.Worksheet.Range[string.Format("A{0}:{1}{2}", ItemWSProp.RowInitialValues, typeColumn, ItemWSProp.RowInitialValues + array.GetLength(0) - 1)].Value = array;
                        }
                        catch (COMException ex)
                        {
                            // A failed write is reported and cancels the global token. The loop
                            // still moves to the next sheet, and the style passes then skip their
                            // retries.
                            System.Windows.MessageBox.Show(string.Format($"Irregularidad en la inserción de la matriz de datos de la hoja {i}") + $"Excepción Message:{ex.Message}"
                                   , "Inserción a Excel Fallida", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            CancelGlobalToken();
                        }
                        finally
                        {
                            ++i;
                            array = null;
                        }
                    }
                    stopwatch.Stop();
                    Console.WriteLine("Duración Transformar Matrix e Insertar:" + stopwatch.ElapsedMilliseconds.ToString("N0"));
                    #endregion
                    #region Aplicar Estilos Y formulas
                    ConcurrentBag<int> progress = new ConcurrentBag<int>();
                    TasksRows.Clear();
                    StylesCharacters(CoordinatesCharact, WSpParam, progress).Wait();
                    // The row lists are released once the styles have used their counts.
                    foreach (WorksheetProperties ItemWSProp in WSpList)
                    {
                        ItemWSProp.ListOfArraysRows.Clear();
                        ItemWSProp.ListOfArraysRows = null;
                    }
                    #endregion
                }
            });
        }
        /// <summary>
        /// Applies bold and borders in five passes, run one after another, each a Parallel.ForEach
        /// capped at RuntimeEnvironment.TaskLimit threads. Each range is retried until its COM call
        /// succeeds or the global token is cancelled, and each failure is logged through
        /// Configuracion.GuardarError.
        /// </summary>
        async Task StylesCharacters(List<(int, int)> CoordinatesCharact, WorksheetProperties WSpParam, ConcurrentBag<int> progress)
        {
            int CountStyle = 0;
            // Progress total: one step for each block span plus twice the rows of all sheets. With
            // 5 spans and one sheet of 100 rows, the bar counts toward 205.
            int totalStyles = CoordinatesCharact.Count + WorkSheetsProperties.Sum(x => x.ListOfArraysRows.Count) * 2;

            // Each pass has its own lock object, which serializes that pass's error-log writes.
            var lockErrorSaveTitleEntity = new Object();
            var lockErrorSaveRowInitialInv = new Object();
            var lockErrorSaveDataEntity = new Object();
            var lockErrorSaveImportsTotEntity = new Object();
            var lockErrorSaveCharact = new Object();


            Application.Current.Dispatcher.Invoke(() => DescriptionLabelProgress = "Proceso 4 / 10 Aplicando Fórmulas y Estilos Globales");



            #region Aplicar Estilos a Coordenadas Títulos Entidades
            progress = new ConcurrentBag<int>();

            // TotalSubPages grows by one for each sheet that needs series, customs or lot columns;
            // it is not reset here, so repeated calls add up.
            foreach (var ItemWSProp in WSpList)
            {
                if (ItemWSProp.RequireSeries || ItemWSProp.RequirePedimentos || ItemWSProp.RequireLotes)
                {
                    ++TotalSubPages;
                }
            }
            ValueProgress = 0;
            DescriptionLabelProgress = "Proceso 5 / 10 Aplicando Fórmulas y Estilos por cada Producto Movimiento";
            IsIndeterminate = false;

            // Pass 1 bolds columns A to L of every document block span, all on WSpParam's
            // worksheet.
            Parallel.ForEach(CoordinatesCharact,
                           new ParallelOptions { MaxDegreeOfParallelism = RuntimeEnvironment.TaskLimit },
                           x1 =>
                           {
                               bool NoException = false;
                               Range cellRange;
                               // The loop exits on success or on cancellation; a range that keeps
                               // failing is retried with no limit.
                               while (!CancelTokenGlobal.Token.IsCancellationRequested && !NoException)
                               {
                                   try
                                   {
                                       cellRange = WSpParam.Worksheet.Range[string.Format("A{0}:L{1}", x1.Item1, x1.Item2)];
                                       if (cellRange != null)
                                       {
                                           cellRange.Font.Bold = true;
                                           NoException = true;
                                       }
                                       else
                                       {
                                           throw new COMException(string.Format("No fue posible generar rango A{0}:L{1}", x1.Item1, x1.Item2));
                                       }
                                   }
                                   catch (COMException e)
                                   {
                                       lock (lockErrorSaveTitleEntity)
                                       {
                                           Configuracion.GuardarError("throw in Styles TitleEntity Kardex Store Message:"
                                               + e.Message + " Source: " + e.Source);
                                       }
                                       NoException = false;
                                   }
                               }



                               // Interlocked keeps the counter exact across threads; the
                               // dispatcher call shows whatever value CountStyle holds when it
                               // runs.
                               progress.Add(Interlocked.Increment(ref CountStyle));
                               Application.Current.Dispatcher.Invoke(() => SetValueProgress(CountStyle, totalStyles));
                           });
            #endregion

            #region Aplicar Estilos a Coordenadas Títulos Encabezados de Unidades
            // Pass 2 borders the two three-column groups, F:H and J:L, on the first data row of
            // each sheet.
            Parallel.ForEach(WSpList,
                          new ParallelOptions { MaxDegreeOfParallelism = RuntimeEnvironment.TaskLimit },
                          (ItemWSProp, state, index) =>
            {
                bool HasException = false;
                Range cellRange;
                while (!CancelTokenGlobal.Token.IsCancellationRequested && !HasException)
                {
                    try
                    {
                        // The comma in the address makes Range return a union of the two areas.
                        cellRange = ItemWSProp.Worksheet
                        .Range[string.Format("F{0}:H{1},J{2}:L{3}",
                               ItemWSProp.RowInitialValues,
                               ItemWSProp.RowInitialValues,
                               ItemWSProp.RowInitialValues,
                               ItemWSProp.RowInitialValues)];

                        if (cellRange != null)
                        {
                            cellRange.Borders.LineStyle = XlLineStyle.xlContinuous;
                            HasException = true;
                        }
                        else
                        {
                            throw new COMException(string
                                .Format("No fue posible generar rango F{0}:H{1},J{2}:L{3}",
                                        ItemWSProp.RowInitialValues,
                                        ItemWSProp.RowInitialValues,
                                        ItemWSProp.RowInitialValues,
                                        ItemWSProp.RowInitialValues));
                        }

                    }
                    catch (COMException e)
                    {
                        lock (lockErrorSaveRowInitialInv)
                        {
                            Configuracion.GuardarError("throw in Styles RowInitialInv Kardex Store Message:"
                                + e.Message + " Source: " + e.Source);
                        }
                        HasException = false;
                    }
                }
                progress.Add(Interlocked.Increment(ref CountStyle));
                Application.Current.Dispatcher.Invoke(() => SetValueProgress(CountStyle, totalStyles));
            });
            #endregion

            #region Aplicar Estilos a Coordenadas Insertadas Titales y Filas del de Kardex
            // Pass 3 borders the whole data block of each sheet, from column A to the letter of
            // Columns, and from RowInitialValues down by the row count.
            Parallel.ForEach(WSpList,
                           new ParallelOptions { MaxDegreeOfParallelism = RuntimeEnvironment.TaskLimit },
                           (ItemWSProp, state, index) =>
                           {
                               bool HasException = false;
                               Range cellRange;
                               while (!CancelTokenGlobal.Token.IsCancellationRequested && !HasException)
                               {
                                   try
                                   {
                                       string ColMax = GetExcelColumnName(ItemWSProp.Columns);
                                       // With RowInitialValues 8 and 500 rows, the address is
                                       // A8:U507, the same range ExportWorksheets wrote.
                                       cellRange = ItemWSProp.Worksheet
                                       .Range[string.Format("A{0}:{1}{2}", ItemWSProp.RowInitialValues, ColMax, ItemWSProp.RowInitialValues + ItemWSProp.ListOfArraysRows.Count - 1)];

                                       if (cellRange != null)
                                       {
                                           cellRange.Borders.LineStyle = XlLineStyle.xlContinuous;
                                           HasException = true;
                                       }
                                       else
                                       {
                                           throw new COMException(string.Format("No fue posible generar rango A{0}:{1}{2}", ItemWSProp.RowInitialValues, ColMax, ItemWSProp.RowInitialValues + ItemWSProp.ListOfArraysRows.Count - 1));
                                       }

                                   }
                                   catch (COMException e)
                                   {
                                       lock (lockErrorSaveDataEntity)
                                       {
                                           Configuracion.GuardarError("throw in Styles DataEntity Kardex Store Message:"
                                               + e.Message + " Source: " + e.Source);
                                       }
                                       HasException = false;
                                   }
                               }
                               progress.Add(Interlocked.Increment(ref CountStyle));
                               Application.Current.Dispatcher.Invoke(() => SetValueProgress(CountStyle, totalStyles));
                           });
            #endregion

            #region Aplicar Estilos a Coordenadas Importes Totales e Inserción de formulas
            // Pass 4 borders and bolds two three-column spans on the row right after the last data
            // row.
            Parallel.ForEach(WSpList,
                           new ParallelOptions { MaxDegreeOfParallelism = RuntimeEnvironment.TaskLimit },
                           (WSpItem, state, index) =>
                           {
                               // RowPage - 2 equals RowInitialValues plus the row count: with a
                               // start of 8 and 500 rows, that is row 508, the first row below the
                               // data.
                               int RowPage = WSpItem.ListOfArraysRows.Count + 2 + WSpItem.RowInitialValues;

                               string ColLeft1 = GetExcelColumnName(RuntimeEnvironment.Dictionary[9]);
                               string ColRight1 = GetExcelColumnName(RuntimeEnvironment.Dictionary[9] + 2);
                               // ColLeft2 starts three columns right of ColLeft1, so the two
                               // three-column spans sit side by side.
                               string ColLeft2 = GetExcelColumnName(RuntimeEnvironment.Dictionary[9] + 3);
                               string ColRight2 = GetExcelColumnName(RuntimeEnvironment.Dictionary[9] + 5);


                               bool NoException = false;
                               Range cellRange;
                               while (!CancelTokenGlobal.Token.IsCancellationRequested && !NoException)
                               {
                                   try
                                   {
                                       cellRange = WSpItem.Worksheet
                                       .Range[string.Format("{0}{1}:{2}{3},{4}{5}:{6}{7}", ColLeft1, RowPage - 2, ColRight1, RowPage - 2,
                                                                                           ColLeft2, RowPage - 2, ColRight2, RowPage - 2)];
                                       if (cellRange != null)
                                       {
                                           cellRange.Borders.LineStyle = XlLineStyle.xlContinuous;
                                           cellRange.Font.Bold = true;
                                           NoException = true;
                                       }
                                       else
                                       {
                                           throw new COMException(string.Format("No fue posible generar rango {0}{1}:{2}{3},{4}{5}:{6}{7}", ColLeft1, RowPage - 2, ColRight1, RowPage - 2,
                                                                                           ColLeft2, RowPage - 2, ColRight2, RowPage - 2));
                                       }
                                   }
                                   catch (COMException e)
                                   {
                                       lock (lockErrorSaveImportsTotEntity)
                                       {
                                           Configuracion.GuardarError("throw in Styles ImportsTotEntity Kardex Store Message:"
                                               + e.Message + " Source: " + e.Source);
                                       }
                                       NoException = false;
                                   }
                               }

                               progress.Add(Interlocked.Increment(ref CountStyle));
                               Application.Current.Dispatcher.Invoke(() => SetValueProgress(CountStyle, totalStyles));
                           });
            #endregion

            #region Aplicar Estilos a Coordenadas Letras de Indentificación Salidas Entradas Exist Total
            // Pass 5 bolds three columns, starting from the Dictionary[8] entry, on RowPage - 1:
            // row 509 for a start of 8 and 500 rows.
            Parallel.ForEach(WSpList,
                          new ParallelOptions { MaxDegreeOfParallelism = RuntimeEnvironment.TaskLimit },
                          (WSpItem, state, index) =>
                          {
                              int RowPage = WSpItem.ListOfArraysRows.Count + 2 + WSpItem.RowInitialValues;
                              string ColIzq = GetExcelColumnName(RuntimeEnvironment.Dictionary[8]);
                              string ColRight = GetExcelColumnName(RuntimeEnvironment.Dictionary[8] + 2);
                              Range cellRange;
                              bool NoException = false;
                              while (!CancelTokenGlobal.Token.IsCancellationRequested && !NoException)
                              {
                                  try
                                  {
                                      cellRange = WSpItem.Worksheet
                                      .Range[string.Format("{0}{1}:{2}{3}", ColIzq, RowPage - 1, ColRight, RowPage - 1)];

                                      if (cellRange != null)
                                      {
                                          cellRange.Font.Bold = true;
                                          NoException = true;
                                      }
                                      else
                                      {
                                          throw new COMException(string.Format("No fue posible generar rango {0}{1}:{2}{3}", ColIzq, RowPage - 1, ColRight, RowPage - 1));
                                      }

                                  }
                                  catch (COMException e)
                                  {
                                      lock (lockErrorSaveCharact)
                                      {
                                          Configuracion.GuardarError("throw in Styles character Kardex Store Message:"
                                              + e.Message + " Source: " + e.Source);
                                      }
                                      NoException = false;
                                  }
                              }
                              progress.Add(Interlocked.Increment(ref CountStyle));
                              Application.Current.Dispatcher.Invoke(() => SetValueProgress(CountStyle, totalStyles));
                          });
            #endregion

        }
    }
}
