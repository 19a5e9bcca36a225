/*
 * Turns one group of inventory entities into row arrays for the report's worksheets. The current
 * sheet is the last entry of WSpList, and its next free row is kept in RowIteration. Each call
 * resumes at that row and writes a product row for each INVENTORY entity. The lot rows (ASSEMBLE,
 * DECOMPOSE) or characteristic rows (CHANGE) that follow a product are buffered as one block,
 * which is flushed to the sheet with its first and last row recorded when another kind of row
 * arrives or the group ends. Once the next row would pass 1,000,000, the sheet is closed, a new
 * worksheet is added, and the loop index moves back so pending rows are written again there.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Inventory.InventoryReport
{
    partial class InventoryReportViewModel : ProductViewModelBase
    {
        /// <summary>
        /// Entities are taken in list order, and the sheet-change paths take a block's product row
        /// to be the entity just before the block. Because i is moved backwards on those paths, the
        /// for loop can visit an entity more than once.
        /// </summary>
        public async Task SearchGroupToExcelReportAsync(List<ProductInventory> GroupEntity)
        {
            // A null or empty group returns at once and leaves every sheet untouched, RowIteration
            // included.
            if (GroupEntity == null)
                return;
            if (GroupEntity.Count == 0)
                return;
            // With no sheet in WSpList nothing is written, and RowIteration is not touched either,
            // since its final assignment sits inside this branch.
            if (WSpList.Count > 0)
            {
                var ProductsEntity = GroupEntity;
                // Buffer for the open lot or characteristic block. Its rows reach the sheet only
                // when the block is flushed, so a block cut off by a sheet change can be dropped
                // and rewritten. Each case flushes the other kind of block before adding rows, so
                // the buffer holds at most one block at a time.
                var ListOfAllRows = new List<object[]>();
                // Sheet row where the open lot block starts, and the index in ProductsEntity of
                // its first entity; (-1, -1) means no lot block is open.
                var CoordinatesLote = (-1, -1);
                // Same pair of sheet row and entity index for the open characteristic block.
                var CoordinatesCharact = (-1, -1);
                // Next sheet row to fill, resumed from where the previous group left the current
                // sheet.
                var RowInit = WSpList[WSpList.Count - 1].RowIteration;
                // Becomes true once any entity has run through the switch, so the flushes at the
                // top of the INVENTORY case are skipped for the group's first entity.
                var anyRowWithLoteSerieAndAssemble = false;
                // Column flags gathered for the current sheet and not yet pushed to it; each is
                // OR-ed into the sheet and cleared whenever a sheet is closed.
                var RequireSeries = false;
                var RequirePedimentos = false;
                var RequireLotes = false;
                // One (series, pedimentos, lotes) tuple per buffered lot row, kept in the same
                // order as ListOfAllRows, so a split block can fold in the flags of only the rows
                // it keeps.
                var sliceThirdControl = new List<(bool, bool, bool)>();
                for (var i = 0; i < ProductsEntity.Count; i++)
                {
                    var oInventarioExistencia = ProductsEntity[i];
                    // TypeMovement picks the row layout: INVENTORY gives a product row, ASSEMBLE
                    // and DECOMPOSE give lot rows, CHANGE gives a characteristic row.
                    switch (oInventarioExistencia.TypeMovement)
                    {
                        case (int)TypeMovementForReport.INVENTORY:
                            // A product row closes whatever block belongs to the previous product:
                            // its buffered rows are appended to the sheet, and its first row and
                            // last row (RowInit - 1) are recorded.
                            if (anyRowWithLoteSerieAndAssemble)
                            {
                                if (CoordinatesLote.Item1 != -1)
                                {
                                    WSpList[WSpList.Count - 1].CoordinatesLote.Add((CoordinatesLote.Item1, RowInit - 1));
                                    WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfAllRows);
                                    // Lot rows carry their flags in sliceThirdControl and only
                                    // count for the sheet once their block is flushed.
                                    sliceThirdControl.ForEach((x) => { RequireSeries |= x.Item1; RequirePedimentos |= x.Item2; RequireLotes |= x.Item3; });
                                    ListOfAllRows = new List<object[]>();
                                    sliceThirdControl = new List<(bool, bool, bool)>();
                                    CoordinatesLote.Item1 = -1;
                                    CoordinatesLote.Item2 = -1;
                                }
                                if (CoordinatesCharact.Item1 != -1)
                                {
                                    WSpList[WSpList.Count - 1].CoordinatesCharact.Add((CoordinatesCharact.Item1, RowInit - 1));
                                    WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfAllRows);
                                    ListOfAllRows = new List<object[]>();
                                    CoordinatesCharact.Item1 = -1;
                                    CoordinatesCharact.Item2 = -1;
                                }
                            }
                            // Checked after the flush, so the finished block stays on the old
                            // sheet with its flags pushed, and only the new product moves.
                            if (RowInit > 1000000)
                            {
                                WSpList[WSpList.Count - 1].RequireSeries |= RequireSeries;
                                WSpList[WSpList.Count - 1].RequirePedimentos |= RequirePedimentos;
                                WSpList[WSpList.Count - 1].RequireLotes |= RequireLotes;
                                RequireSeries = false;
                                RequirePedimentos = false;
                                RequireLotes = false;
                                // The new worksheet goes after the last sheet in wb, and its
                                // properties become the current sheet at the end of WSpList.
                                WSpList.Add(await AddWorksheetAsync(new WorksheetProperties(), wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count])));
                                RowInit = WSpList[WSpList.Count - 1].RowInitialValues;
                                // i-- cancels the loop's increment, so this same product is
                                // written on the new sheet.
                                i--;
                                continue;
                            }
                            else
                            {
                                // Product rows go straight to the sheet, not into the buffer, as
                                // 11 cells: code, name, abbreviation, initial, incoming and
                                // outgoing quantity, resulting quantity, then the same four
                                // figures for cost. For example, initial 10, income 5 and outputs
                                // 3 give 12.
                                WSpList[WSpList.Count - 1].ListOfArraysRows.Add(
                                    new object[] {
                                        Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(oInventarioExistencia.ProductCode), oInventarioExistencia.ProductName, oInventarioExistencia.Abbreviation,
                                        oInventarioExistencia.InitialExistence,
                                        oInventarioExistencia.ExistenceIncome, oInventarioExistencia.ExistenceOutputs,
                                        oInventarioExistencia.InitialExistence + oInventarioExistencia.ExistenceIncome - oInventarioExistencia.ExistenceOutputs,
                                        oInventarioExistencia.InitialCost,
                                        oInventarioExistencia.CostIncome, oInventarioExistencia.CostOutputs,
                                        oInventarioExistencia.InitialCost + oInventarioExistencia.CostIncome - oInventarioExistencia.CostOutputs});
                                RowInit++;
                                // When the next entity's type is one of the three
                                // ProductMovementDb constants, break leaves the switch before
                                // ControllerOfColumnsRequires runs. This product's own flags are
                                // therefore gathered only when no such row follows it, as for the
                                // group's last entity.
                                if (i + 1 < GroupEntity.Count)
                                {
                                    var miembros = new List<int> { Utilities.Cons.ProductMovementDb.ASSEMBLE, Utilities.Cons.ProductMovementDb.DECOMPOSE, Utilities.Cons.ProductMovementDb.CHANGE };
                                    if (miembros.Exists(x => x == GroupEntity[i + 1].TypeMovement))
                                    {
                                        break;
                                    }
                                }
                                var (series, pedimentos, lotes) = ControllerOfColumnsRequires(oInventarioExistencia.ExistenceControl);
                                RequireSeries |= series;
                                RequirePedimentos |= pedimentos;
                                RequireLotes |= lotes;
                            }
                            break;

                        // Lot rows. An open characteristic block is flushed first, keeping the
                        // buffer down to one block.
                        case (int)TypeMovementForReport.ASSEMBLE:
                        case (int)TypeMovementForReport.DECOMPOSE:
                            if (CoordinatesCharact.Item1 != -1)
                            {
                                WSpList[WSpList.Count - 1].CoordinatesCharact.Add((CoordinatesCharact.Item1, RowInit - 1));
                                WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfAllRows);
                                ListOfAllRows = new List<object[]>();
                                CoordinatesCharact.Item1 = -1;
                                CoordinatesCharact.Item2 = -1;
                            }
                            // Sheet full: the lot row cannot be placed, so the sheet is closed in
                            // one of three ways below and the loop index is moved back.
                            if (RowInit > 1000000)
                            {
                                if (CoordinatesLote.Item1 != -1)
                                {
                                    // The open block would not fit even on a fresh sheet starting
                                    // at RowInitialValues, so it is split and the part up to row
                                    // 1,000,000 stays here.
                                    if (ListOfAllRows.Count >= 1000000 - WSpList[WSpList.Count - 1].RowInitialValues)
                                    {
                                        // Rows that still fit on this sheet, from the block's
                                        // first row through row 1,000,000; a block starting at row
                                        // 999,991 keeps 10.
                                        var range = (1000000 - CoordinatesLote.Item1) + 1;
                                        WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfAllRows.Take(range));
                                        WSpList[WSpList.Count - 1].CoordinatesLote.Add((CoordinatesLote.Item1, RowInit - 1));
                                        // RowInit becomes start + range, 1,000,001 in that
                                        // example, and is saved as the closed sheet's
                                        // RowIteration.
                                        RowInit = CoordinatesLote.Item1 + range;
                                        WSpList[WSpList.Count - 1].RowIteration = RowInit;
                                        // Only the flags of the kept rows are folded in, matched
                                        // by position in sliceThirdControl.
                                        var r1 = sliceThirdControl.Take(range).ToList();
                                        r1.ForEach((x) => { RequireSeries |= x.Item1; RequirePedimentos |= x.Item2; RequireLotes |= x.Item3; });
                                        WSpList[WSpList.Count - 1].RequireSeries |= RequireSeries;
                                        WSpList[WSpList.Count - 1].RequirePedimentos |= RequirePedimentos;
                                        WSpList[WSpList.Count - 1].RequireLotes |= RequireLotes;
                                        RequireSeries = false;
                                        RequirePedimentos = false;
                                        RequireLotes = false;
                                        WSpList.Add(await AddWorksheetAsync(new WorksheetProperties(), wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count])));
                                        RowInit = WSpList[WSpList.Count - 1].RowInitialValues;
                                        // After the loop's increment, i is CoordinatesLote.Item2 +
                                        // range, the first entity of the block not yet written.
                                        // The rest of the block then starts a new lot block on the
                                        // new sheet without its product row. With the block
                                        // starting at entity 500 and range 10, the loop resumes at
                                        // entity 510.
                                        i = CoordinatesLote.Item2 + range - 1;
                                    }
                                    else
                                    {
                                        // The block fits on a fresh sheet, so it moves whole with
                                        // its product. The sheet's last entry, taken to be the
                                        // product row since lot rows sit in the buffer, is
                                        // removed, and the buffered rows are dropped.
                                        WSpList[WSpList.Count - 1].ListOfArraysRows.RemoveAt(WSpList[WSpList.Count - 1].ListOfArraysRows.Count - 1);
                                        // The product row was written one row before the block, so
                                        // the closed sheet ends there.
                                        RowInit = CoordinatesLote.Item1 - 1;
                                        WSpList[WSpList.Count - 1].RowIteration = RowInit;
                                        WSpList[WSpList.Count - 1].RequireSeries |= RequireSeries;
                                        WSpList[WSpList.Count - 1].RequirePedimentos |= RequirePedimentos;
                                        WSpList[WSpList.Count - 1].RequireLotes |= RequireLotes;
                                        RequireSeries = false;
                                        RequirePedimentos = false;
                                        RequireLotes = false;
                                        WSpList.Add(await AddWorksheetAsync(new WorksheetProperties(), wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count])));
                                        RowInit = WSpList[WSpList.Count - 1].RowInitialValues;
                                        // After the increment, i is CoordinatesLote.Item2 - 1, the
                                        // product entity just before the block, which is written
                                        // again with all its lot rows on the new sheet.
                                        i = CoordinatesLote.Item2 - 2;
                                    }
                                    // Whichever way the sheet closed, the block state is cleared.
                                    // The discarded buffer's flags are not folded in, because
                                    // those rows are written again on the new sheet.
                                    CoordinatesLote.Item1 = -1;
                                    CoordinatesLote.Item2 = -1;
                                    ListOfAllRows = new List<object[]>();
                                    sliceThirdControl = new List<(bool, bool, bool)>();
                                }
                                else
                                {
                                    // When the product row was just written it moves to the new
                                    // sheet, so it is removed here and RowInit is stepped back by one.
                                    var productRowLast = i > 0 && ProductsEntity[i - 1].TypeMovement == (int)TypeMovementForReport.INVENTORY;
                                    if (productRowLast)
                                    {
                                        WSpList[WSpList.Count - 1].ListOfArraysRows.RemoveAt(WSpList[WSpList.Count - 1].ListOfArraysRows.Count - 1);
                                        RowInit--;
                                    }
                                    // The closed sheet ends at RowInit, already stepped back when
                                    // its product row was removed.
                                    WSpList[WSpList.Count - 1].RowIteration = RowInit;
                                    WSpList[WSpList.Count - 1].RequireSeries |= RequireSeries;
                                    WSpList[WSpList.Count - 1].RequirePedimentos |= RequirePedimentos;
                                    WSpList[WSpList.Count - 1].RequireLotes |= RequireLotes;
                                    RequireSeries = false;
                                    RequirePedimentos = false;
                                    RequireLotes = false;
                                    WSpList.Add(await AddWorksheetAsync(new WorksheetProperties(), wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count])));
                                    RowInit = WSpList[WSpList.Count - 1].RowInitialValues;
                                    // No lot block is open, so this is the first lot row. When its
                                    // product row is at i - 1, i - 2 reprocesses that product row
                                    // on the new sheet after the increment; otherwise (it follows
                                    // characteristic rows) only this row is handled again.
                                    i += productRowLast ? -2 : -1;
                                    CoordinatesLote.Item1 = -1;
                                    CoordinatesLote.Item2 = -1;
                                    ListOfAllRows = new List<object[]>();
                                }
                                continue;
                            }
                            else
                            {
                                // Starts a lot block; its first sheet row and entity index are
                                // kept so a sheet change can rewind to it.
                                if (CoordinatesLote.Item1 == -1)
                                {
                                    CoordinatesLote.Item1 = RowInit;
                                    CoordinatesLote.Item2 = i;
                                    ListOfAllRows = new List<object[]>();
                                }
                                // The first 11 cells line up with the product row's columns. Name
                                // and cost cells stay empty, and the resulting quantity is an
                                // Excel formula on this row's D, E and F cells, such as =D25 + E25
                                // - F25 for row 25.
                                var rowArrays = new List<object>()
                                        {
                                                "", "", "", oInventarioExistencia.InitialExistence,
                                                oInventarioExistencia.ExistenceIncome, oInventarioExistencia.ExistenceOutputs, $"=D{RowInit} + E{RowInit} - F{RowInit}", "", "", "", "",
                                        };
                                // A lot number of "0" or empty leaves the lot and expiry cells
                                // blank. Otherwise the expiry goes in as an Excel DATE formula
                                // whose three arguments are the year, month and day, formatted
                                // with commas between them.
                                if (oInventarioExistencia.LotNumber.Equals("0") || oInventarioExistencia.LotNumber.Equals(""))
                                {
                                    rowArrays.Add("");
                                    rowArrays.Add("");
                                }
                                else
                                {
                                    rowArrays.Add(Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(oInventarioExistencia.LotNumber));
                                    rowArrays.Add($"=DATE({oInventarioExistencia.ExpirationDate:yyyy,MM,dd})");
                                }
                                // Only DECOMPOSE rows fill the serial cell; ASSEMBLE rows get a
                                // blank so the later cells keep their positions.
                                if (oInventarioExistencia.TypeMovement == (int)TypeMovementForReport.DECOMPOSE)
                                {
                                    rowArrays.Add(Tablero_Comercial.Domain.Utilities.UtilitiesForExcel.NormaliceTextCodesForExcel(oInventarioExistencia.NumberSerie.ToString()));
                                }
                                else
                                {
                                    rowArrays.Add("");
                                }
                                // A petition of "0" or empty blanks all six customs cells.
                                // Otherwise the cells hold petition, petition date as a DATE
                                // formula, customs number, customs, KeySat and exchange rate.
                                if (oInventarioExistencia.Petition.Equals("0") || oInventarioExistencia.Petition.Equals(""))
                                {
                                    rowArrays.Add("");
                                    rowArrays.Add("");
                                    rowArrays.Add("");
                                    rowArrays.Add("");
                                    rowArrays.Add("");
                                    rowArrays.Add("");
                                }
                                else
                                {
                                    rowArrays.Add(oInventarioExistencia.Petition);
                                    rowArrays.Add($"=DATE({oInventarioExistencia.PetitionDate:yyyy,MM,dd})");
                                    rowArrays.Add(oInventarioExistencia.CustumsNumber);
                                    rowArrays.Add(oInventarioExistencia.Customs);
                                    rowArrays.Add(oInventarioExistencia.KeySat);
                                    rowArrays.Add(oInventarioExistencia.ExchangeRate);
                                }
                                // DECOMPOSE rows end with a Status cell, so they have 21 cells
                                // against 20 for ASSEMBLE rows.
                                if (oInventarioExistencia.TypeMovement == (int)TypeMovementForReport.DECOMPOSE)
                                {
                                    rowArrays.Add(oInventarioExistencia.Status);
                                }
                                // The row waits in the buffer, but RowInit still advances so the
                                // next formula and the block's end coordinate point at the right
                                // sheet rows.
                                ListOfAllRows.Add(rowArrays.ToArray());
                                RowInit++;
                                // The flag tuple is stored per row rather than OR-ed at once, so a
                                // split block can count only the rows it keeps.
                                sliceThirdControl.Add(ControllerOfColumnsRequires(oInventarioExistencia.ExistenceControl));
                            }
                            break;

                        // Characteristic rows. An open lot block is flushed first, together with
                        // its flags.
                        case (int)TypeMovementForReport.CHANGE:
                            if (CoordinatesLote.Item1 != -1)
                            {
                                WSpList[WSpList.Count - 1].CoordinatesLote.Add((CoordinatesLote.Item1, RowInit - 1));
                                WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfAllRows);
                                sliceThirdControl.ForEach((x) => { RequireSeries |= x.Item1; RequirePedimentos |= x.Item2; RequireLotes |= x.Item3; });
                                ListOfAllRows = new List<object[]>();
                                sliceThirdControl = new List<(bool, bool, bool)>();
                                CoordinatesLote.Item1 = -1;
                                CoordinatesLote.Item2 = -1;
                            }
                            // Sheet full. Unlike a lot block, a characteristic block is never
                            // split: it moves whole with its product, or this row moves with the
                            // product just before it.
                            if (RowInit > 1000000)
                            {
                                if (CoordinatesCharact.Item1 != -1)
                                {
                                    // Same rewind as for a lot block that fits: drop the product
                                    // row taken to be last on the sheet, end the sheet at the row
                                    // before the block, and after the increment resume at entity
                                    // CoordinatesCharact.Item2 - 1.
                                    WSpList[WSpList.Count - 1].ListOfArraysRows.RemoveAt(WSpList[WSpList.Count - 1].ListOfArraysRows.Count - 1);
                                    RowInit = CoordinatesCharact.Item1 - 1;
                                    WSpList[WSpList.Count - 1].RowIteration = RowInit;
                                    WSpList[WSpList.Count - 1].RequireSeries |= RequireSeries;
                                    WSpList[WSpList.Count - 1].RequirePedimentos |= RequirePedimentos;
                                    WSpList[WSpList.Count - 1].RequireLotes |= RequireLotes;
                                    RequireSeries = false;
                                    RequirePedimentos = false;
                                    RequireLotes = false;
                                    WSpList.Add(await AddWorksheetAsync(new WorksheetProperties(), wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count])));
                                    RowInit = WSpList[WSpList.Count - 1].RowInitialValues;
                                    i = CoordinatesCharact.Item2 - 2;
                                    CoordinatesCharact.Item1 = -1;
                                    CoordinatesCharact.Item2 = -1;
                                    ListOfAllRows = new List<object[]>();
                                }
                                else
                                {
                                    // As for the first lot row: when the product row was just
                                    // written, it moves to the new sheet, and RowIteration is
                                    // stepped back by one while RowInit is left as it is.
                                    var productRowLast = i > 0 && ProductsEntity[i - 1].TypeMovement == (int)TypeMovementForReport.INVENTORY;
                                    if (productRowLast)
                                        WSpList[WSpList.Count - 1].ListOfArraysRows.RemoveAt(WSpList[WSpList.Count - 1].ListOfArraysRows.Count - 1);
                                    WSpList[WSpList.Count - 1].RowIteration = productRowLast ? RowInit - 1 : RowInit;
                                    WSpList[WSpList.Count - 1].RequireSeries |= RequireSeries;
                                    WSpList[WSpList.Count - 1].RequirePedimentos |= RequirePedimentos;
                                    WSpList[WSpList.Count - 1].RequireLotes |= RequireLotes;
                                    RequireSeries = false;
                                    RequirePedimentos = false;
                                    RequireLotes = false;
                                    WSpList.Add(await AddWorksheetAsync(new WorksheetProperties(), wb.Worksheets.Add(After: wb.Sheets[wb.Sheets.Count])));
                                    RowInit = WSpList[WSpList.Count - 1].RowInitialValues;
                                    // Resumes at the product entity i - 1 when its row was
                                    // removed, otherwise at this row.
                                    i += productRowLast ? -2 : -1;
                                    CoordinatesCharact.Item1 = -1;
                                    CoordinatesCharact.Item2 = -1;
                                    ListOfAllRows = new List<object[]>();
                                }
                                continue;
                            }
                            else
                            {
                                // Starts a characteristic block, keeping its first sheet row and
                                // entity index for a rewind.
                                if (CoordinatesCharact.Item1 == -1)
                                {
                                    CoordinatesCharact.Item1 = RowInit;
                                    CoordinatesCharact.Item2 = i;
                                    ListOfAllRows = new List<object[]>();
                                }
                                // Joins the non-empty characteristics with " - "; "Red", "" and
                                // "L" give "Red - L", and three empty ones give an empty name.
                                var progress = "";
                                if (!oInventarioExistencia.Characteristic1.Equals(string.Empty)) progress += oInventarioExistencia.Characteristic1;
                                if (!oInventarioExistencia.Characteristic2.Equals(string.Empty))
                                {
                                    if (!progress.Equals(string.Empty)) progress += " - ";
                                    progress += oInventarioExistencia.Characteristic2;
                                }
                                if (!oInventarioExistencia.Characteristic3.Equals(string.Empty))
                                {
                                    if (!progress.Equals(string.Empty)) progress += " - ";
                                    progress += oInventarioExistencia.Characteristic3;
                                }
                                // Seven cells: the description takes the name column, and the
                                // resulting quantity is computed here as a value rather than a
                                // formula. Cost and later cells are left out, and characteristic
                                // rows add no column flags.
                                ListOfAllRows.Add(new object[] {  "", progress, oInventarioExistencia.Abbreviation, oInventarioExistencia.InitialExistence,
                                        oInventarioExistencia.ExistenceIncome, oInventarioExistencia.ExistenceOutputs, oInventarioExistencia.InitialExistence + oInventarioExistencia.ExistenceIncome - oInventarioExistencia.ExistenceOutputs});
                                RowInit++;
                            }
                            break;
                    }
                    // Reached by every entity whose case ends with break; the continue paths after
                    // a sheet change skip it.
                    anyRowWithLoteSerieAndAssemble = true;
                }
                // Closes the last open block after the loop, then pushes the flags still pending
                // to the current sheet.
                if (anyRowWithLoteSerieAndAssemble)
                {
                    if (CoordinatesLote.Item1 != -1)
                    {
                        WSpList[WSpList.Count - 1].CoordinatesLote.Add((CoordinatesLote.Item1, RowInit - 1));
                        WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfAllRows);
                        sliceThirdControl.ForEach((x) => { RequireSeries |= x.Item1; RequirePedimentos |= x.Item2; RequireLotes |= x.Item3; });
                        ListOfAllRows = new List<object[]>();
                        CoordinatesLote.Item1 = -1;
                        CoordinatesLote.Item2 = -1;
                    }
                    if (CoordinatesCharact.Item1 != -1)
                    {
                        WSpList[WSpList.Count - 1].CoordinatesCharact.Add((CoordinatesCharact.Item1, RowInit - 1));
                        WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfAllRows);
                        ListOfAllRows = new List<object[]>();
                        CoordinatesCharact.Item1 = -1;
                        CoordinatesCharact.Item2 = -1;
                    }
                    WSpList[WSpList.Count - 1].RequireSeries |= RequireSeries;
                    WSpList[WSpList.Count - 1].RequirePedimentos |= RequirePedimentos;
                    WSpList[WSpList.Count - 1].RequireLotes |= RequireLotes;
                }
                // Saved so the next group's call resumes on the row after the last one used here.
                WSpList[WSpList.Count - 1].RowIteration = RowInit;
            }
        }
    }
}
