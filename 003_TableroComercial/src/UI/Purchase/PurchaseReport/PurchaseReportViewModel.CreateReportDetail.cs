/*
 * Builds the detailed purchase report in an Excel workbook: it queries buy and sell movement
 * records for a filter, runs FieldsCaculation over them, and writes them to a worksheet with
 * headers, lookup formulas, totals and a sort. Create_Report_Detail drives the steps in that
 * order. As it goes it updates the shared progress properties ValueProgress,
 * DescriptionLabelProgress, IsIndeterminate and VisibilityProgress, and it uses the Workbook, Ws
 * and currentRow state of the partial class. GettingReportDetail supplies the data, while arn, aro
 * and the local SetTotalsRow format the rows from 10 down to the totals row. The detail level in
 * the filter fixes which columns hold units, price, net, discount, tax and total, and so where the
 * totals land.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    internal partial class PurchaseReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// Bolds columns 1 to 3 (A:C) for rows MinRow to MaxRow. It works synchronously and returns
        /// an already completed task, so awaiting it adds no asynchrony, and the ref parameter is
        /// never reassigned.
        /// </summary>
        internal static Task arn(ref Excel.Worksheet ws, int MinRow, int MaxRow)
        {
            ws.Range[ws.Cells[MinRow, 1], ws.Cells[MaxRow, 3]].Font.Bold = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Draws continuous borders on every cell of rows MinRow to MaxRow, columns 1 to
        /// ColumnsData; like arn, it finishes before it returns.
        /// </summary>
        internal static Task aro(ref Excel.Worksheet ws, int MinRow, int MaxRow, int ColumnsData)
        {
            ws.Range[ws.Cells[MinRow, 1], ws.Cells[MaxRow, ColumnsData]].Borders.LineStyle = XlLineStyle.xlContinuous;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the repository query on a thread pool thread with the global cancellation token and
        /// the current user level, and returns the list once that work is awaited; an exception
        /// from the query reaches the caller.
        /// </summary>
        async Task<List<MovementDetail>> GettingReportDetail(FilterReport Filter)
        {
            List<MovementDetail> ListMovementsDetail = null;

            await Task.Run(async () =>
            {
                ListMovementsDetail = await DocumentRepository.GetDocumentBuysSells(Filter, CancelTokenGlobal.Token, RuntimeEnvironment.LevelUser);
            });

            return ListMovementsDetail;
        }

        async Task<int> Create_Report_Detail(FilterReport filter, bool IsFormula, bool IsChecked_Grouped_Product, bool IsChecked_Grouped_Supplier)
        { 
            /*ObtainDataSet Proceso 1/9*/
            ValueProgress = 0;
            DescriptionLabelProgress = "Proceso 1/9 Consulta de Datos";

            // The stopwatch times only the data query, and its elapsed time is stored in the sheet
            // properties as ElapsedTime.
            var stopwatch = Stopwatch.StartNew();
        
            List<MovementDetail> ListMovementsDetail = await GettingReportDetail(filter);

            stopwatch.Stop();

            /*Procesing Data Proceso 2/9*/
            ValueProgress = 0;
            DescriptionLabelProgress = "Proceso 2 / 9 Procesamiento de Datos";
            IsIndeterminate = false;

            List<WorksheetProperties> WSpList = new List<WorksheetProperties>();
   
            await Task.Run(async () =>
            {
                // FieldsCaculation's result replaces the queried list, so every later step writes
                // the calculated records.
                ListMovementsDetail  = await FieldsCaculation(ListMovementsDetail);              
            });                

            WorksheetProperties Wsp = new WorksheetProperties
            {
                Id = 1,
                WorksheetName = "Detallado",
                IdDocumentType = -2,
                GroupEntity = ListMovementsDetail,
                Filter  = filter.Serialize(),
                ElapsedTime = stopwatch.Elapsed,
            };
            WSpList.Add(Wsp);

            /* Load Data */
            
            WorksheetProperties selectedSheet = WSpList.OrderByDescending(x => x.CoordinatesCharact.Count).First();
            // All seven column positions start at 0 and stay 0 unless the detail level is 2, 3 or
            // 4.
            int columnUnits = default;
            int columnPrice = default;
            int columnNeto = default;
            int columDiscount = default;
            int columnNetoDiscount = default;
            int columnTax = default;
            int columnTotal = default;
            var remaining = selectedSheet.CoordinatesCharact.Count;

            int RowInitialValues = 0;

            /* Generando Documento*/
            ValueProgress = 0;
            VisibilityProgress = Visibility.Visible;
            DescriptionLabelProgress = "Proceso 3 / 5 Generando Documento";
            List<SelectItem> listOfDocumentPlus = DocumentTypeVal.OrderBy(x => x.Id).ToList();
            List<SelectItem> listOfMovementPlus = MovementTypeVal.OrderBy(x => x.Id).ToList();

            listOfDocumentPlus.Add(new SelectItem { Id = -2, Code = "Entradas si.", Description = "Entradas si." });
            listOfDocumentPlus.Add(new SelectItem { Id = -3, Code = "Salidas no.", Description = "Salidas no." });

            listOfMovementPlus.Add(new SelectItem { Id = -4, Code = "Entradas si.", Description = "Entradas si." });
            listOfMovementPlus.Add(new SelectItem { Id = -5, Code = "Salidas no.", Description = "Salidas no." });

            await Task.Run(async () =>
            {
                // Each level moves the seven value columns two places right: level 2 puts units at
                // 13 (M) and total at 19 (S), level 3 uses 15 to 21, and level 4 uses 17 to 23.
                switch (filter.DetailLevelId)
                {
                    case 2:
                        columnUnits = 13;
                        columnPrice = 14;
                        columnNeto = 15;
                        columDiscount = 16;
                        columnNetoDiscount = 17;
                        columnTax = 18;
                        columnTotal = 19;
                        break;
                    case 3:
                        columnUnits = 15;
                        columnPrice = 16;
                        columnNeto = 17;
                        columDiscount = 18;
                        columnNetoDiscount = 19;
                        columnTax = 20;
                        columnTotal = 21;
                        break;
                    case 4:
                        columnUnits = 17;
                        columnPrice = 18;
                        columnNeto = 19;
                        columDiscount = 20;
                        columnNetoDiscount = 21;
                        columnTax = 22;
                        columnTotal = 23;
                        break;
                }
                // Sheets are made in ascending order of CoordinatesCharact count, and
                // pAllPc.Wait() is called before each sheet is built.
                foreach (var Item in WSpList.OrderBy(selector => selector.CoordinatesCharact.Count))
                {
                    pAllPc.Wait();
                    DescriptionLabelProgress = $"Generando Hoja {Item.WorksheetName} {remaining:000} de {selectedSheet.CoordinatesCharact.Count} visibles";

                    Ws = Workbook.Sheets.Add();
                    // "Detallado" is renamed before the name checks below, so the entry built here
                    // takes the else branch, not the green-tab branch.
                    if (Item.WorksheetName == "Detallado")
                    { 
                        Item.WorksheetName = "APL_Detalle_Documentos";
                    }

                    // remaining is padded to three digits, so a value of 7 names the sheet "007
                    // APL_Detalle_Documentos".
                    Ws.Name = $"{remaining:000} {Item.WorksheetName}";
            
                    // Sheets with these names are moved after the first sheet, get a green tab
                    // (RGB 0, 176, 80), and start at row 0.
                    if (Item.WorksheetName == "Características" ||
                        Item.WorksheetName == "APL_GrupoEmpresa" ||
                        Item.WorksheetName == "APL_Empresa" ||
                        Item.WorksheetName == "APL_Sucursal" ||
                        Item.WorksheetName == "APL_Moneda" ||
                        Item.WorksheetName == "APL_Documentos_Detalles_Tipo" ||
                        Item.WorksheetName == "APL_Documentos_Detalles_Movimiento" ||
                        Item.WorksheetName == "APL_Documentos_Detalles_Estatus" ||
                        Item.WorksheetName == "APL_Documentos_Tipo" ||
                        Item.WorksheetName == "APL_SupplierType" ||
                        Item.WorksheetName == "APL_EntityState" ||
                        Item.WorksheetName == "APL_EntityCity" ||
                        Item.WorksheetName == "APL_Entidades" ||
                        Item.WorksheetName == "APL_Depositos" ||
                        Item.WorksheetName == "APL_Linea" ||
                        Item.WorksheetName == "APL_Marca" ||
                        Item.WorksheetName == "APL_Documento 2023")
                    {
                        Ws.Move(After: Workbook.Sheets[1]);
                        Ws.Tab.Color = System.Drawing.Color.FromArgb(0, 176, 80);
                        Ws.Range[Ws.Cells[Ws.Cells.Rows.Count, 1], Ws.Cells[Ws.Cells.Rows.Count, 1 + Ws.Rows.Count]].End[XlDirection.xlUp].Select();
                        RowInitialValues = 0;
                    }
                    else
                    {
                        // Otherwise the start row is two below currentRow's value: 8 gives 10, and
                        // an empty cell converts to 0, which gives 2.
                        RowInitialValues = global::System.Convert.ToInt32(currentRow.Value2) + 2;
                    }

                    Client.Info($"{RowInitialValues.ToString()}", false);

                    ValueProgress = 0;
                    DescriptionLabelProgress = "Proceso 4 / 9 Procesando Transformaciones";
                    IsIndeterminate = false;

                    // The data goes to the sheet at position 1 + WSpList.Count, which is position
                    // 2 with the one entry here; it is not written through Ws.
                    Excel.Worksheet wsPlus = Workbook.Sheets[1 + WSpList.Count()];
                    // C gets the cell at row record count + 10 and at the column equal to the
                    // property count; 50 records and 20 properties give row 60, column 20.
                    C = wsPlus.Cells[(ListMovementsDetail.Count() + 10), TypeMovementDetail.ElementsInProperties().Count()];

                    int columnIterator = 1;

                    // Only properties reported as "String" become headers in row 1, so
                    // columnIterator ends one column past the last such header, where the six
                    // extra headers begin.
                    foreach (var header in TypeMovementDetail.ElementsInPropertyAsAscii())
                    {
                        if (header.Item2 == "String")
                        {
                            wsPlus.Cells[1, columnIterator] = header.Item1;
                            columnIterator += 1;
                        }
                    }
                       
                    Headers_Style(ref wsPlus, 0, TypeMovementDetail.ElementsInProperties().Count());

                    // The extra headers carry the level's column numbers: level 2 gives
                    // "FORMULA_UNITARIO_15", "_17" and "_19", and an unmatched level gives "_0"
                    // three times.
                    wsPlus.Cells[1, columnIterator] = "FORMULA_UNITARIO_" + columnNeto;

                    Headers_Style(ref wsPlus, 0, columnIterator);

                    wsPlus.Cells[1, columnIterator + 1] = "FORMULA_UNITARIO_" + columnNetoDiscount;

                    Headers_Style(ref wsPlus, 0, columnIterator + 1);

                    wsPlus.Cells[1, columnIterator + 2] = "FORMULA_UNITARIO_" + columnTotal;

                    Headers_Style(ref wsPlus, 0, columnIterator + 2);

                    wsPlus.Cells[1, columnIterator + 3] = "CUSTOM_MATCH_LASTCOST";

                    Headers_Style(ref wsPlus, 0, columnIterator + 3);

                    wsPlus.Cells[1, columnIterator + 4] = "Mov +";

                    Headers_Style(ref wsPlus, 0, columnIterator + 4);

                    wsPlus.Cells[1, columnIterator + 5] = "Doc +";

                    Headers_Style(ref wsPlus, 0, columnIterator + 5);

                    Worksheet_Freeze(ref wsPlus);

                    #region HASH_PAYLOAD_SEED
                    int HeightRow = 0;

                    // HueHeight starts at the property count, and each record goes to row
                    // HueHeight + 1 before HueHeight grows by one; with 20 properties the records
                    // fill rows 21, 22 and onward.
                    int HueHeight = TypeMovementDetail.ElementsInProperties().Count();

                    await Task.Run(() =>
                {
                    DescriptionLabelProgress = "Trabajando...";
                    int i = 1;
                    IsIndeterminate = false;

                    foreach (var settings in ListMovementsDetail)
                    {
                        pAllPc.Wait();

                        IsProgress = false;
                        // i is read before it is incremented, so the first record reports 100 /
                        // total_rows percent; a total_rows of 0 is treated as 1 so the division
                        // never fails.
                        ValueProgress = (i * 100d) / ((total_rows == 0d) ? 1d : total_rows);

                        // columnIterator restarts at 1 for each record, and the values use the
                        // same "String" filter and order as the row 1 headers, so each value lands
                        // under its header.
                        columnIterator = 1;
                        HeightRow = HueHeight + 1;

                        i++;

                        foreach (var header in TypeMovementDetail.ElementsInPropertyAsAscii())
                        {
                            if (header.Item2 == "String")
                            {
                                switch (header.Item1)
                                {
                                    case "Collection":
                                        // The items of Collection are joined into one cell, one
                                        // item per line.
                                        wsPlus.Cells[HeightRow, columnIterator] = string.Join(Environment.NewLine, settings.Collection);
                                        break;

                                    default:
                                        // Other properties are read by name, and the
                                        // null-conditional call passes null for a null value
                                        // instead of throwing.
                                        wsPlus.Cells[HeightRow, columnIterator] = ObtainPropertyValue.GetPropertyValue(settings, header.Item1)?.ToString();
                                        break;
                                }

                                columnIterator += 1;
                            }
                        }

                        HueHeight += 1;
                    }

                    // The labels for the four lookup columns go in row 10, columns AE to AH.
                    wsPlus.Range["AE10:AH10"].Activate();
                    wsPlus.Range["AE10"].Value = "Cód. Tipo de Documento";
                    wsPlus.Range["AF10"].Value = "Tipo de Documento";
                    wsPlus.Range["AG10"].Value = "Cód. Tipo de Movimiento";
                    wsPlus.Range["AH10"].Value = "Tipo de Movimiento";
 
                    // AE..AH are written only in row 11; they read the codes in L11 and K11 as the
                    // text before the first "#", so a value without "#" makes FIND fail and
                    // VALUE returns an error there.
                    wsPlus.Range["AE11"].Formula = string.Format("=VALUE(LEFT($L11, FIND(\"#\",$L11)-1))");
                    // Code not found in columns B:C of rows 1 to 1000 of the lookup sheet shows
                    // "Indeterminado" instead of an error; the formulas use English function
                    // names, which Excel translates to the sheet's language.
                    wsPlus.Range["AF11"].Formula = string.Format("=IFERROR(VLOOKUP($AE11, 'APL_Documentos_Tipo'!$B$1:$C$1000, 2, FALSE), \"Indeterminado\")");
                    wsPlus.Range["AG11"].Formula = string.Format("=VALUE(LEFT($K11, FIND(\"#\",$K11)-1))");
                    wsPlus.Range["AH11"].Formula = string.Format("=IFERROR(VLOOKUP($AG11, 'APL_Documentos_Detalles_Movimiento'!$B$1:$C$1000, 2, FALSE), \"Indeterminado\")");
                });
                    
                    #endregion

                    wsPlus.UsedRange.Columns.AutoFit();
                    wsPlus.UsedRange.Rows.AutoFit();
                
                    DescriptionLabelProgress = "Calculando Sumatorias.";

                    // Searches "*" backwards by rows to find the last row holding any value, then
                    // adds one; the row 1 headers ensure a match exists. A last filled row of 60
                    // gives 61.
                    var rowTotalPlus = (wsPlus.Cells.Find("*", System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                    XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious, false,
                    System.Reflection.Missing.Value, System.Reflection.Missing.Value).Row + 1);

                    // Rows 10 to rowTotalPlus get bold columns A:C and borders over columns 1 to
                    // 18, whatever the detail level.
                    await arn(ref wsPlus, 10, rowTotalPlus);
                    await aro(ref wsPlus, 10, rowTotalPlus, 18);
                    // The totals row is placed one row below rowTotalPlus, with units, price, net
                    // and total taken from the detail level's columns, or 13 to 16 otherwise.
                    if (columnUnits != default)
                        await SetTotalsRow(ref wsPlus, 10, rowTotalPlus + 1, columnUnits, columnPrice, columnNeto, columnTotal);
                    else
                        await SetTotalsRow(ref wsPlus, 10, rowTotalPlus + 1, 13, 14, 15, 16);

                    DescriptionLabelProgress = "Ordenando Registros.";
                    
                    // Sorts rows 10 to rowTotalPlus across every used column, ascending by column
                    // E and then by column D.
                    wsPlus.Range[wsPlus.Cells[10, 1], wsPlus.Cells[rowTotalPlus, wsPlus.UsedRange.Column + wsPlus.UsedRange.Columns.Count - 1]].Sort(
                    wsPlus.Range["E10"], XlSortOrder.xlAscending,
                    wsPlus.Range["D10"], System.Reflection.Missing.Value, XlSortOrder.xlAscending);
                } 
            });

            VisibilityProgress = Visibility.Collapsed;
            IsIndeterminate = false;

            // Returns the sum of the fields even and total_Pages as they stand, since nothing in
            // this method assigns them.
            int FilesFromEntities = even + total_Pages;
                return FilesFromEntities;

            // Writes the totals row through FormulaLocal, so the Spanish function names SUMAR.SI
            // and SUMA are parsed in Excel's interface language.
            Task SetTotalsRow(ref Excel.Worksheet ws, int MinRow, int RowTotal, int ColumnUnit, int ColumnPrice, int ColumnNeto, int ColumnTotal)
            {
                // The units cell sums the unit column from MinRow to the row above, counting only
                // rows where column B is not empty; with MinRow 10, RowTotal 62 and units at 13 it
                // reads =SUMAR.SI($B10:$B61,"<>", M10:M61).
                ws.Range[ws.Cells[RowTotal, ColumnUnit], ws.Cells[RowTotal, ColumnUnit]].FormulaLocal = $"=SUMAR.SI($B{MinRow}:$B{RowTotal - 1},\"<>\", {GetExcelColumnName(ColumnUnit)}{MinRow}:{GetExcelColumnName(ColumnUnit)}{RowTotal - 1})";
                // One formula goes to the whole range from net to total, and its column reference
                // is relative, so Excel shifts it per cell: at level 2, O62 sums O$10:O$61 and S62
                // sums S$10:S$61.
                ws.Range[ws.Cells[RowTotal, ColumnNeto], ws.Cells[RowTotal, ColumnTotal]].FormulaLocal = $"=SUMA({GetExcelColumnName(ColumnNeto)}${MinRow}:{GetExcelColumnName(ColumnNeto)}${RowTotal - 1})";
                // Borders and bold start one column left of units, which is column L at level 2.
                ws.Range[ws.Cells[RowTotal, ColumnUnit - 1], ws.Cells[RowTotal, ColumnTotal]].Borders.LineStyle = XlLineStyle.xlContinuous;
                ws.Range[ws.Cells[RowTotal, ColumnUnit - 1], ws.Cells[RowTotal, ColumnTotal]].Font.Bold = true;
                // The price cell in the totals row is cleared, so no total shows under price.
                ws.Cells[RowTotal, ColumnPrice].ClearContents();
                return Task.CompletedTask;
            }
        }
    }
}
