/*
 * Writes one product group of inventory rows into the last worksheet of WSpList, starting a new
 * worksheet when the row count passes 1000000. The group is a run of warehouse entrance rows (type
 * 1), each optionally followed by lot or serial rows (types 2 and 4) or characteristic rows (type
 * 3). OpenTheBook keeps heading rows, finished data rows and the current detail run in separate
 * buffers, and records row ranges for later styling. On overflow it either restarts the whole
 * product on a fresh sheet or closes the current sheet with CloseWorksheet, calls AddWorksheet,
 * resets its buffers and moves i back so items are processed again. CloseWorksheet adds the total
 * row and moves buffers, ranges and column flags into the sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Domain.Utilities;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Entities.Domain;
using System.Threading.Tasks;
using Action = System.Action;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    internal partial class InventoryReportViewModel : ProductViewModelBase
    {
        private sealed partial class InventoryWorkbookBuilder
        {
            internal async Task OpenTheBook(List<ProductInventory> GroupEntity)
            {
                // Needs a non-empty group and at least one sheet, because the last sheet's
                // RowIteration is the starting row.
                if (GroupEntity == null || GroupEntity.Count == 0 || WSpList.Count <= 0)
                {
                    return;
                }

                //Verifica que al menos una entrada cumpla con el modo de impresión
                bool isEntityVerified = false;
                // The group is written only if at least one entrance row passes the print mode.
                // Modes other than the four listed reject every row, so the group is skipped. For
                // example, OnlyWithStock with initial 5, income 0 and outputs 5 gives 0, which is
                // not above 0, so that row fails.
                GroupEntity.Where(x => x.TypeMovement == 1).Select(x =>
                {
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.All)
                    {
                        return true;
                    }
                    if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyWithMovements)
                    {
                        if (x.ExistenceIncome != 0 || x.ExistenceOutputs != 0)
                        {
                            return true;
                        }
                    }
                    else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyWithStock)
                    {
                        if (0 < x.InitialExistence + x.ExistenceIncome - x.ExistenceOutputs)
                        {
                            return true;
                        }
                    }
                    else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.WithMovementsOrStock)
                    {
                        if (x.ExistenceIncome != 0 || x.ExistenceOutputs != 0 || 0 < x.InitialExistence + x.ExistenceIncome - x.ExistenceOutputs)
                        {
                            return true;
                        }
                    }
                    return false;
                }).ToList().ForEach(x => isEntityVerified |= x);

                if (!isEntityVerified)
                {
                    return;
                }

                WorksheetProperties pagina = new WorksheetProperties();
                // A sheet already at the row limit gets a new sheet appended before this product
                // starts.
                if (WSpList[WSpList.Count - 1].RowIteration >= 1000000)
                {
                    WSpList.Add(await Create_Add_Worksheet(pagina, (Worksheet)ExcelManager.wb.Worksheets.Add(After: ExcelManager.wb.Sheets[ExcelManager.wb.Sheets.Count])));
                }

                // Buffers for one product: title, characteristic and lot ranges as (first, last)
                // sheet rows; the two heading rows; the open detail run; finished data rows; and
                // column flags of the open lot run, one entry per pending row.
                var titleCoordinates = new List<(int, int)>();
                var charactCoordinates = new List<(int, int)>();
                var loteCoordinates = new List<(int, int)>();
                var headerRows = new List<object[]>();
                var pendingRows = new List<object[]>();
                var dataRows = new List<object[]>();
                var pendingRequires = new List<(bool, bool, bool)>();
                // -1 means no open run. The Start rows are sheet rows where a run began, and the
                // Start indexes are positions in GroupEntity to rewind to.
                int charactStartRow = -1;
                int charactStartIndex = -1;
                int loteStartRow = -1;
                int loteStartIndex = -1;
                // The title takes two rows and data starts after it. For example, RowIteration 8
                // puts the title on 8 and 9 and the first data row on 10.
                int row = WSpList[WSpList.Count - 1].RowIteration;
                AddProductTitle(titleCoordinates, headerRows, GroupEntity[0], row);
                row += 2;
                int dataStartRow = row;
                // Becomes true after the first iteration that reaches the switch, including
                // skipped items, and enables closing open runs.
                bool processedAny = false;
                bool requireSeries = false;
                bool requirePedimentos = false;
                bool requireLotes = false;
                // Set by each entrance row and applied to the detail rows that follow it. Modes
                // not listed leave the previous value unchanged.
                bool skipEntrance = false;

                for (int i = 0; i < GroupEntity.Count; i++)
                {
                    //El producto no cabe en la hoja actual: se reinicia completo en una hoja nueva
                    if (row >= 1000000 && dataStartRow > WSpList[WSpList.Count - 1].RowInitialValues + 2
                        && headerRows.Count + dataRows.Count + pendingRows.Count <= 1000000 - WSpList[WSpList.Count - 1].RowInitialValues)
                    {
                        i = -1;
                        // The old sheet is not closed: everything buffered for this product is
                        // dropped and rebuilt on the new sheet.
                        await AddWorksheet();
                        requireSeries = false;
                        requirePedimentos = false;
                        requireLotes = false;
                        skipEntrance = false;
                        charactStartRow = -1;
                        charactStartIndex = -1;
                        loteStartRow = -1;
                        loteStartIndex = -1;
                        // Rows on the new sheet start from that sheet's RowIteration.
                        row = WSpList[WSpList.Count - 1].RowIteration;
                        charactCoordinates = new List<(int, int)>();
                        loteCoordinates = new List<(int, int)>();
                        titleCoordinates = new List<(int, int)>();
                        headerRows = new List<object[]>();
                        pendingRows = new List<object[]>();
                        dataRows = new List<object[]>();
                        pendingRequires = new List<(bool, bool, bool)>();
                        AddProductTitle(titleCoordinates, headerRows, GroupEntity[0], row);
                        row += 2;
                        dataStartRow = row;
                        continue;
                    }

                    ProductInventory item = GroupEntity[i];
                    switch (item.TypeMovement)
                    {
                        //Entrada por almacén
                        case 1:
                            if (ProductPrintItem.ModePrintProduct == ModePrintProduct.All)
                            {
                                skipEntrance = false;
                            }
                            else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyWithMovements)
                            {
                                skipEntrance = !(item.ExistenceIncome != 0 || item.ExistenceOutputs != 0);
                            }
                            else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.OnlyWithStock)
                            {
                                skipEntrance = !(0 < item.InitialExistence + item.ExistenceIncome - item.ExistenceOutputs);
                            }
                            else if (ProductPrintItem.ModePrintProduct == ModePrintProduct.WithMovementsOrStock)
                            {
                                skipEntrance = !(item.ExistenceIncome != 0 || item.ExistenceOutputs != 0 || 0 < item.InitialExistence + item.ExistenceIncome - item.ExistenceOutputs);
                            }

                            // A new entrance row ends any open characteristic or lot run. The
                            // run's range closes at the previous row, its rows move into dataRows,
                            // and lot flags are merged. This happens before the skip check, so a
                            // skipped entrance still ends the run before it.
                            if (processedAny)
                            {
                                if (charactStartRow != -1)
                                {
                                    charactCoordinates.Add((charactStartRow, row - 1));
                                    dataRows.AddRange(pendingRows);
                                    pendingRows = new List<object[]>();
                                    charactStartRow = -1;
                                    charactStartIndex = -1;
                                }
                                if (loteStartRow != -1)
                                {
                                    loteCoordinates.Add((loteStartRow, row - 1));
                                    dataRows.AddRange(pendingRows);
                                    foreach (var requires in pendingRequires)
                                    {
                                        requireSeries |= requires.Item1;
                                        requirePedimentos |= requires.Item2;
                                        requireLotes |= requires.Item3;
                                    }
                                    pendingRows = new List<object[]>();
                                    pendingRequires = new List<(bool, bool, bool)>();
                                    loteStartRow = -1;
                                    loteStartIndex = -1;
                                }
                            }

                            if (skipEntrance)
                            {
                                break;
                            }

                            // Overflow at an entrance closes the sheet with what it holds.
                            // Decrementing i makes this same entrance the first item on the new
                            // sheet, whose rows start at RowInitialValues.
                            if (row > 1000000)
                            {
                                i--;
                                row = CloseWorksheet(charactCoordinates, loteCoordinates, titleCoordinates, headerRows, dataRows, dataStartRow, row, requireSeries, requirePedimentos, requireLotes);
                                await AddWorksheet();
                                row = WSpList[WSpList.Count - 1].RowInitialValues;
                                requireSeries = false;
                                requirePedimentos = false;
                                requireLotes = false;
                                skipEntrance = false;
                                charactCoordinates = new List<(int, int)>();
                                loteCoordinates = new List<(int, int)>();
                                titleCoordinates = new List<(int, int)>();
                                headerRows = new List<object[]>();
                                dataRows = new List<object[]>();
                                AddProductTitle(titleCoordinates, headerRows, GroupEntity[0], row);
                                row += 2;
                                dataStartRow = row;
                                continue;
                            }

                            // Total is initial plus income minus outputs, for example 10 + 4 − 3 =
                            // 11; cost follows the same formula.
                            dataRows.Add(new object[] { UtilitiesForExcel.NormaliceTextCodesForExcel(item.WareHouseCode), item.WareHouseName, item.Abbreviation,
                                item.InitialExistence, item.ExistenceIncome, item.ExistenceOutputs, item.InitialExistence + item.ExistenceIncome - item.ExistenceOutputs,
                                item.InitialCost, item.CostIncome, item.CostOutputs, item.InitialCost + item.CostIncome - item.CostOutputs });
                            row++;

                            // When detail rows follow, this entrance adds no flags here; the flags
                            // come from its lot rows through pendingRequires when the run is
                            // closed.
                            if (i + 1 < GroupEntity.Count && new List<int> { 2, 4, 3 }.Exists(x => x == GroupEntity[i + 1].TypeMovement))
                            {
                                break;
                            }

                            // Only an entrance with no detail rows after it adds its own
                            // control-type flags.
                            var columnsRequires = ExcelManager.ControllerOfColumnsRequires(item.ExistenceControl);
                            requireSeries = requireSeries | columnsRequires.Item1;
                            requirePedimentos = requirePedimentos | columnsRequires.Item2;
                            requireLotes = requireLotes | columnsRequires.Item3;
                            break;

                        //Detalle de lote o serie
                        case 2:
                        case 4:
                            if (skipEntrance)
                            {
                                break;
                            }

                            // A lot row ends an open characteristic run.
                            if (processedAny && charactStartRow != -1)
                            {
                                charactCoordinates.Add((charactStartRow, row - 1));
                                dataRows.AddRange(pendingRows);
                                pendingRows = new List<object[]>();
                                charactStartRow = -1;
                                charactStartIndex = -1;
                            }

                            if (row > 1000000)
                            {
                                // Overflow at the first lot row removes the entrance's data row
                                // and rewinds so the loop continues at the previous item, which
                                // moves the entrance to the new sheet along with its lots.
                                if (loteStartRow == -1)
                                {
                                    i = i - 2;
                                    dataRows.RemoveAt(dataRows.Count - 1);
                                    row--;
                                    row = CloseWorksheet(charactCoordinates, loteCoordinates, titleCoordinates, headerRows, dataRows, dataStartRow, row, requireSeries, requirePedimentos, requireLotes);
                                    await AddWorksheet();
                                    row = WSpList[WSpList.Count - 1].RowInitialValues;
                                    requireSeries = false;
                                    requirePedimentos = false;
                                    requireLotes = false;
                                    skipEntrance = false;
                                    loteStartRow = -1;
                                    loteStartIndex = -1;
                                    pendingRows = new List<object[]>();
                                    charactCoordinates = new List<(int, int)>();
                                    loteCoordinates = new List<(int, int)>();
                                    titleCoordinates = new List<(int, int)>();
                                    headerRows = new List<object[]>();
                                    dataRows = new List<object[]>();
                                    AddProductTitle(titleCoordinates, headerRows, GroupEntity[0], row);
                                    row += 2;
                                    dataStartRow = row;
                                    continue;
                                }

                                // If the open lot run fits on a fresh sheet, the loop continues at
                                // the item before the run. The entrance row is removed, and the
                                // sheet closes with its total at loteStartRow − 1. The run's
                                // pending rows are dropped and rebuilt on the new sheet.
                                if (pendingRows.Count + headerRows.Count < 1000000 - WSpList[WSpList.Count - 1].RowInitialValues)
                                {
                                    //El lote completo se mueve a la hoja nueva junto con su entrada
                                    i = loteStartIndex - 2;
                                    dataRows.RemoveAt(dataRows.Count - 1);
                                    row = loteStartRow - 1;
                                    row = CloseWorksheet(charactCoordinates, loteCoordinates, titleCoordinates, headerRows, dataRows, dataStartRow, row, requireSeries, requirePedimentos, requireLotes);
                                }
                                else
                                {
                                    //El lote no cabe en una hoja: se divide
                                    int fitCount = 1000000 - loteStartRow + 1;
                                    dataRows.AddRange(pendingRows.Take(fitCount));
                                    i = loteStartIndex + fitCount - 1;
                                    // This range uses row before row is reassigned on the next
                                    // line.
                                    loteCoordinates.Add((loteStartRow, row - 1));
                                    row = loteStartRow + fitCount;
                                    foreach (var requires in pendingRequires.Take(fitCount).ToList())
                                    {
                                        requireSeries |= requires.Item1;
                                        requirePedimentos |= requires.Item2;
                                        requireLotes |= requires.Item3;
                                    }
                                    row = CloseWorksheet(charactCoordinates, loteCoordinates, titleCoordinates, headerRows, dataRows, dataStartRow, row, requireSeries, requirePedimentos, requireLotes);
                                }

                                // Both lot overflow cases continue on the new sheet with empty
                                // buffers and flags.
                                await AddWorksheet();
                                row = WSpList[WSpList.Count - 1].RowInitialValues;
                                requireSeries = false;
                                requirePedimentos = false;
                                requireLotes = false;
                                skipEntrance = false;
                                loteStartRow = -1;
                                loteStartIndex = -1;
                                pendingRows = new List<object[]>();
                                charactCoordinates = new List<(int, int)>();
                                loteCoordinates = new List<(int, int)>();
                                titleCoordinates = new List<(int, int)>();
                                headerRows = new List<object[]>();
                                dataRows = new List<object[]>();
                                pendingRequires = new List<(bool, bool, bool)>();
                                AddProductTitle(titleCoordinates, headerRows, GroupEntity[0], row);
                                row += 2;
                                dataStartRow = row;
                                continue;
                            }

                            // The first lot row of a run records where it starts, for later range
                            // closing and rewinding.
                            if (loteStartRow == -1)
                            {
                                loteStartRow = row;
                                loteStartIndex = i;
                                pendingRows = new List<object[]>();
                            }

                            // Column G is a formula that refers to the sheet row this array will
                            // occupy. For example, row 120 gives "=D120 + E120 - F120", so row
                            // must stay in step with the number of rows written.
                            var loteRow = new List<object> { "", "", "", item.InitialExistence, item.ExistenceIncome, item.ExistenceOutputs, $"=D{row} + E{row} - F{row}", "", "", "", "" };
                            // A lot of "0" or empty leaves the lot and expiry cells blank;
                            // otherwise expiry is written as a =DATE formula.
                            if (item.LotNumber.Equals("0") || item.LotNumber.Equals(""))
                            {
                                loteRow.Add("");
                                loteRow.Add("");
                            }
                            else
                            {
                                loteRow.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(item.LotNumber));
                                loteRow.Add($"=DATE({item.ExpirationDate:yyyy,MM,dd})");
                            }

                            // The serial cell is filled only for type 4.
                            if (item.TypeMovement == 4)
                            {
                                loteRow.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(item.NumberSerie.ToString()));
                            }
                            else
                            {
                                loteRow.Add("");
                            }

                            // A pedimento of "0" or empty leaves all six customs cells blank.
                            if (item.Petition.Equals("0") || item.Petition.Equals(""))
                            {
                                loteRow.Add("");
                                loteRow.Add("");
                                loteRow.Add("");
                                loteRow.Add("");
                                loteRow.Add("");
                                loteRow.Add("");
                            }
                            else
                            {
                                loteRow.Add(item.Petition);
                                loteRow.Add($"=DATE({item.PetitionDate:yyyy,MM,dd})");
                                loteRow.Add(item.CustumsNumber);
                                loteRow.Add(item.Customs);
                                loteRow.Add(item.KeySat);
                                loteRow.Add(item.ExchangeRate);
                            }

                            // Only type 4 rows get a status cell, so they have 21 cells against 20
                            // for type 2.
                            if (item.TypeMovement == 4)
                            {
                                loteRow.Add(item.Status);
                            }

                            pendingRows.Add(loteRow.ToArray());
                            row++;
                            // Flags are kept per pending row, so a split counts only the rows that
                            // stay on the sheet.
                            pendingRequires.Add(ExcelManager.ControllerOfColumnsRequires(item.ExistenceControl));
                            break;

                        //Detalle de características
                        case 3:
                            if (skipEntrance)
                            {
                                break;
                            }

                            // A characteristic row ends an open lot run and merges its flags.
                            if (loteStartRow != -1)
                            {
                                loteCoordinates.Add((loteStartRow, row - 1));
                                dataRows.AddRange(pendingRows);
                                foreach (var requires in pendingRequires)
                                {
                                    requireSeries |= requires.Item1;
                                    requirePedimentos |= requires.Item2;
                                    requireLotes |= requires.Item3;
                                }
                                pendingRows = new List<object[]>();
                                pendingRequires = new List<(bool, bool, bool)>();
                                loteStartRow = -1;
                                loteStartIndex = -1;
                            }

                            if (row > 1000000)
                            {
                                // For the first characteristic row, the loop continues at the
                                // previous item and the entrance row is removed. For a later one,
                                // it continues at the item before the run, and the sheet ends just
                                // above the run. The run's pending rows are dropped either way.
                                if (charactStartRow == -1)
                                {
                                    i = i - 2;
                                    dataRows.RemoveAt(dataRows.Count - 1);
                                    row--;
                                }
                                else
                                {
                                    i = charactStartIndex - 2;
                                    dataRows.RemoveAt(dataRows.Count - 1);
                                    row = charactStartRow - 1;
                                }
                                row = CloseWorksheet(charactCoordinates, loteCoordinates, titleCoordinates, headerRows, dataRows, dataStartRow, row, requireSeries, requirePedimentos, requireLotes);
                                await AddWorksheet();
                                row = WSpList[WSpList.Count - 1].RowInitialValues;
                                requireSeries = false;
                                requirePedimentos = false;
                                requireLotes = false;
                                skipEntrance = false;
                                charactStartRow = -1;
                                charactStartIndex = -1;
                                pendingRows = new List<object[]>();
                                charactCoordinates = new List<(int, int)>();
                                loteCoordinates = new List<(int, int)>();
                                titleCoordinates = new List<(int, int)>();
                                headerRows = new List<object[]>();
                                dataRows = new List<object[]>();
                                AddProductTitle(titleCoordinates, headerRows, GroupEntity[0], row);
                                row += 2;
                                dataStartRow = row;
                                continue;
                            }

                            if (charactStartRow == -1)
                            {
                                charactStartRow = row;
                                charactStartIndex = i;
                                pendingRows = new List<object[]>();
                            }

                            // Joins the non-empty characteristics with " - "; for example "Rojo",
                            // "", "Grande" becomes "Rojo - Grande".
                            string characteristics = "";
                            if (!item.Characteristic1.Equals(string.Empty))
                            {
                                characteristics += item.Characteristic1;
                            }
                            if (!item.Characteristic2.Equals(string.Empty))
                            {
                                if (!characteristics.Equals(string.Empty))
                                {
                                    characteristics += " - ";
                                }
                                characteristics += item.Characteristic2;
                            }
                            if (!item.Characteristic3.Equals(string.Empty))
                            {
                                if (!characteristics.Equals(string.Empty))
                                {
                                    characteristics += " - ";
                                }
                                characteristics += item.Characteristic3;
                            }

                            // Characteristic rows have 7 cells: blank code, joined text, unit and
                            // the three quantities with their total.
                            pendingRows.Add(new object[] { "", characteristics, item.Abbreviation, item.InitialExistence, item.ExistenceIncome, item.ExistenceOutputs,
                                item.InitialExistence + item.ExistenceIncome - item.ExistenceOutputs });
                            row++;
                            break;
                    }

                    processedAny = true;
                }

                // Runs still open after the last item are closed the same way a new entrance would
                // close them.
                if (processedAny)
                {
                    if (charactStartRow != -1)
                    {
                        charactCoordinates.Add((charactStartRow, row - 1));
                        dataRows.AddRange(pendingRows);
                        pendingRows = new List<object[]>();
                        charactStartRow = -1;
                        charactStartIndex = -1;
                    }
                    if (loteStartRow != -1)
                    {
                        loteCoordinates.Add((loteStartRow, row - 1));
                        dataRows.AddRange(pendingRows);
                        foreach (var requires in pendingRequires)
                        {
                            requireSeries |= requires.Item1;
                            requirePedimentos |= requires.Item2;
                            requireLotes |= requires.Item3;
                        }
                        pendingRows = new List<object[]>();
                        pendingRequires = new List<(bool, bool, bool)>();
                        loteStartRow = -1;
                        loteStartIndex = -1;
                    }
                }

                // Always closes the product on the current sheet, adding its total row.
                row = CloseWorksheet(charactCoordinates, loteCoordinates, titleCoordinates, headerRows, dataRows, dataStartRow, row, requireSeries, requirePedimentos, requireLotes);
            }

            /// <summary>
            /// Agrega una hoja nueva al final del libro.
            /// </summary>
            private async Task AddWorksheet()
            {
                // The new sheet is placed after the workbook's last sheet, and its properties
                // become the last entry of WSpList, which all later writes use.
                WSpList.Add(await Create_Add_Worksheet(new WorksheetProperties(), (Worksheet)ExcelManager.wb.Worksheets.Add(After: ExcelManager.wb.Sheets[ExcelManager.wb.Sheets.Count])));
            }

            /// <summary>
            /// Agrega el encabezado del producto.
            /// </summary>
            private static void AddProductTitle(List<(int, int)> titleCoordinates, List<object[]> headerRows, ProductInventory product, int row)
            {
                // The title range covers the two heading rows that start at row.
                titleCoordinates.Add((row, row + 1));
                headerRows.Add(new object[] { "Producto", UtilitiesForExcel.NormaliceTextCodesForExcel(product.ProductCode) });
                headerRows.Add(new object[] { "Nombre", product.ProductName });
            }

            /// <summary>
            /// Cierra el producto en la hoja actual con su fila de totales y devuelve la siguiente fila.
            /// </summary>
            private int CloseWorksheet(List<(int, int)> charactCoordinates, List<(int, int)> loteCoordinates, List<(int, int)> titleCoordinates,
                List<object[]> headerRows, List<object[]> dataRows, int dataStartRow, int row, bool requireSeries, bool requirePedimentos, bool requireLotes)
            {
                // Everything is written into the last sheet of WSpList.
                var sheet = WSpList[WSpList.Count - 1];
                sheet.CoordinatesCharact.AddRange(charactCoordinates);
                sheet.CoordinatesLote.AddRange(loteCoordinates);
                sheet.CoordinatesTitleEntity.AddRange(titleCoordinates);
                // The data range ends just above the total row, and the totals range also includes
                // the total row.
                sheet.CoordinatesDataEntity.Add((dataStartRow, row - 1));
                sheet.CoordinatesImportsTotEntity.Add((dataStartRow, row));
                // Columns D to G are summed with SUMIF conditioned on column A. Column A is empty
                // in lot and characteristic rows and holds the warehouse code in entrance rows.
                // Columns H to K use plain SUM.
                dataRows.Add(new object[] { "", "", "Total",
                    $"=SUMIF($A{dataStartRow}:$A{row - 1},\">\"\"\", D{dataStartRow}:D{row - 1})",
                    $"=SUMIF($A{dataStartRow}:$A{row - 1},\">\"\"\", E{dataStartRow}:E{row - 1})",
                    $"=SUMIF($A{dataStartRow}:$A{row - 1},\">\"\"\", F{dataStartRow}:F{row - 1})",
                    $"=SUMIF($A{dataStartRow}:$A{row - 1},\">\"\"\", G{dataStartRow}:G{row - 1})",
                    $"=SUM(H{dataStartRow}:H{row - 1})",
                    $"=SUM(I{dataStartRow}:I{row - 1})",
                    $"=SUM(J{dataStartRow}:J{row - 1})",
                    $"=SUM(K{dataStartRow}:K{row - 1})" });
                // With data on rows 10 to 14, the total goes to 15 and the next product starts at
                // 16.
                row++;
                sheet.RowIteration = row;
                // Column flags are merged with the sheet's, so they only turn on.
                sheet.RequireSeries |= requireSeries;
                sheet.RequirePedimentos |= requirePedimentos;
                sheet.RequireLotes |= requireLotes;
                // Heading rows are stored before data rows, matching their sheet positions two
                // rows above dataStartRow.
                sheet.ListOfArraysRows.AddRange(headerRows);
                sheet.ListOfArraysRows.AddRange(dataRows);
                return row;
            }
        }
    }
}
