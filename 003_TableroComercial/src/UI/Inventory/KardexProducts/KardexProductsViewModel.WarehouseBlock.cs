/*
 * Lays out a kardex report on Excel worksheets: one method turns a warehouse's Kardex rows into
 * row arrays and row-coordinate lists on the shared Skgrptrpt6 accumulator, and the others push
 * those arrays to each sheet in WSpList, format the totals, and delete column groups a sheet does
 * not need. Skgrptrpt6.RowIteration is the running worksheet row; every row added to
 * ListOfArraysRows advances it, and all formulas and coordinates are built from it.
 * InsertDataMatrix empties and nulls each sheet's ListOfArraysRows, so it must run after every row
 * has been built. SettingColumnsIfTheyExists shifts or disables the column indexes that
 * FormatoSheet reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    partial class KardexProductsViewModel : ProductViewModelBase
    {
        // Nuevo Método 
        private (bool, bool, bool, int, (bool, bool, bool)) DocumentAPressExcelEntityWareHouse(List<Kardex> GroupWareHouse, int IndexGE, ref SKGRPTRPT6 Skgrptrpt6)
        {
            // Builds one warehouse block (two header rows, movement rows, a "Total Almacén" row)
            // and returns (movement-rows-present flag, stopped-early-and-not-on-last-sheet,
            // hit-the-row-limit, index to resume from or -1, column requirement flags). breaker is
            // never reassigned, so it always ORs true into the insert flag.
            bool breaker = true;
            // A null or empty group writes nothing and leaves RowIteration as it was.
            if (GroupWareHouse == null)return (false, false, false, -1, (false, false, false));
            if (GroupWareHouse.Count == 0) return (false, false, false, -1, (false, false, false));
            bool cBreaker = false;

            (bool, bool, bool, int, (bool, bool, bool)) UniqueSalidaComplex = (false,false, false, -1, (false, false, false));
            // Set only when a non-initial movement has Units or UnitsHiden above zero; with
            // IsCheked_PrintProduct_OnlyProductsWithMovement on, a false value here removes the
            // whole block at the end.
            bool IsCheked_PrintProduct_OnlyProductsWithMovement_Insert = false;
            // Keeps the group's starting index, so a stop can report either where the group began
            // or the item reached.
            int forIndex = IndexGE;
            // Holds a worksheet row, not a movement id: the first row after the init row of the
            // open grouped block, or -1 when no block is open.
            int IdMoventPast = -1;
            bool req_ExchangeRate = false, req_Pedimentos = false, req_Series = false;

            // Needs room for the two header rows, at least one data row and the total row below
            // the one-million-row cap. On the last sheet it reports the starting IndexGE with the
            // second flag false; on any other sheet it reports -1 with the second flag true.
            // Either way nothing has been written yet.
            if (Skgrptrpt6.RowIteration + 5 >= 1000000)
            {
                //No se pueden hacer más instrucciones si una WareHouse tiene más de 1mill de registros.
                if (Skgrptrpt6.RowInitialTitles == WSpList.LastOrDefault().RowInitialValues)
                {
                    return (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, false, true, IndexGE, (req_ExchangeRate, req_Pedimentos, req_Series));
                }
                return (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, true, true, -1, (req_ExchangeRate, req_Pedimentos, req_Series));
            }

            // The first header row; restoring RowIteration to this value undoes the whole block.
            int RowInitialDataIteration = Skgrptrpt6.RowIteration;

            // Position in ListOfArraysRows where this block starts, used by RemoveRange when the
            // block is discarded.
            int rowInitialList = Skgrptrpt6.ListOfArraysRows.Count;
            Skgrptrpt6.ListOfArraysRows.Add(new object[] { "Almacén", "", UtilitiesForExcel.NormaliceTextCodesForExcel(GroupWareHouse[0].WareHouseCode) });
            Skgrptrpt6.ListOfArraysRows.Add(new object[] { "Nombre", "", GroupWareHouse[0].WareHouseName});

            // Both header rows are counted here, so rowInitialDataWarehouse below is the first
            // data row.
            Skgrptrpt6.RowIteration += 2;

            //Marcar coordenadas de cada entidad (Inciio y Fin)
            List<(int, int)> CordinatesCharact = new List<(int, int)>();
            //Anotar inicio de Valores Iniciales
            List<int> CordinatesRowInitialInv = new List<int>();
            //Datas WH
            List<object[]> ListOfArraysWareHouse = new List<object[]>();
            // Anchors the total formulas and the coordinate ranges. The total row refers back to
            // this row's column H and L balances.
            int rowInitialDataWarehouse = Skgrptrpt6.RowIteration;
            // Id of the previous item's movement. Grouped rows with the same id are appended to
            // the open block instead of starting a new one.
            int IdMent = -1;
            foreach (Kardex item in GroupWareHouse)
            {
                // Set when the row cap is hit on the last sheet. The breaks below leave only the
                // switch, so the loop finishes the current item and stops here on the next pass.
                if (cBreaker)break;
                // Initial-inventory rows go straight into ListOfArraysRows with empty cells in
                // column C, and their rows are recorded for formatting.
                if (item.Type == 0)//Valores Iniciales
                {   
                    CordinatesRowInitialInv.Add(Skgrptrpt6.RowIteration);
                    Skgrptrpt6.ListOfArraysRows.Add(new object[] { ""
                        , "", ""
                        , "", ""
                        , "Inventario Inicial", ""
                        , string.Format("{0}", item.Units), ""
                        , "Inventario Inicial", ""
                        , string.Format("{0}", item.SpecificCost) });

                    Skgrptrpt6.RowIteration++;
                }
                else
                {
                    switch (item.ExistenceControl)
                    {
                        // Existence controls 2 and 3 produce grouped blocks: one init row from
                        // ArmInitWareHouse followed by entry rows from ArmEntrada, buffered in
                        // ListOfArraysWareHouse until the block is closed.
                        case 2:
                        case 3:
                            // Same movement as the previous item: another entry line in the open
                            // block, with no new init row.
                            if (item.IdMovent == IdMent)
                            {
                                ArmEntrada(item, ref ListOfArraysWareHouse, ref Skgrptrpt6.RowIteration);
                            }
                            else
                            {
                                // No block is open: a new block starts, and its init row is
                                // computed from the row just above it.
                                if (IdMoventPast == -1)
                                {
                                    // A new block is not started at or past the cap. On the last
                                    // sheet the stop result reports forIndex when nothing has
                                    // qualified under the only-with-movement option, and IndexGE
                                    // otherwise. On other sheets the method returns at once
                                    // without a total row.
                                    if (Skgrptrpt6.RowIteration >= 1000000)
                                    {
                                        if (WSpList.LastOrDefault().RowInitialValues == Skgrptrpt6.RowInitialTitles)
                                        {
                                            cBreaker = true;
                                            if (IsCheked_PrintProduct_OnlyProductsWithMovement && !IsCheked_PrintProduct_OnlyProductsWithMovement_Insert)
                                            {
                                                UniqueSalidaComplex = (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, false, true, forIndex, (req_ExchangeRate, req_Pedimentos, req_Series));
                                                break;
                                            }
                                            UniqueSalidaComplex = (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, false, true, IndexGE, (req_ExchangeRate, req_Pedimentos, req_Series));
                                            break;
                                        }
                                        //No se pueden hacer más instrucciones si una WareHouse tiene más de 1mill de registros.
                                        return (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, true, true, -1, (req_ExchangeRate, req_Pedimentos, req_Series));
                                    }
                                    //Es el primer movimiento
                                    ArmInitWareHouse(item, Skgrptrpt6.RowIteration-1, ref ListOfArraysWareHouse, ref Skgrptrpt6.RowIteration);//Init 
                                    // Set after ArmInitWareHouse has advanced RowIteration, so the
                                    // open block's recorded range starts at the first entry row,
                                    // not at the init row.
                                    IdMoventPast = Skgrptrpt6.RowIteration;
                                    ArmEntrada(item, ref ListOfArraysWareHouse, ref Skgrptrpt6.RowIteration);//Entrada
                                }
                                else
                                {
                                    if (Skgrptrpt6.RowIteration >= 1000000)
                                    {
                                        // At the cap the open block is closed and flushed first,
                                        // so its rows and coordinates are not lost when the loop
                                        // stops.
                                        CordinatesCharact.Add((IdMoventPast, Skgrptrpt6.RowIteration - 1));
                                        IdMoventPast = -1;
                                        Skgrptrpt6.ListOfArraysRows.AddRange(ListOfArraysWareHouse);
                                        ListOfArraysWareHouse = new List<object[]>();
                                        //Return
                                        if (WSpList.LastOrDefault().RowInitialValues == Skgrptrpt6.RowInitialTitles)
                                        {
                                            cBreaker = true;
                                            if (IsCheked_PrintProduct_OnlyProductsWithMovement && !IsCheked_PrintProduct_OnlyProductsWithMovement_Insert)
                                            {
                                                UniqueSalidaComplex = (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, false, true, forIndex, (req_ExchangeRate, req_Pedimentos, req_Series));
                                                break;
                                            }
                                            UniqueSalidaComplex = (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, false, true, IndexGE, (req_ExchangeRate, req_Pedimentos, req_Series));
                                            break;
                                        }
                                        //No se pueden hacer más instrucciones si una WareHouse tiene más de 1mill de registros.
                                        return (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, true, true, -1, (req_ExchangeRate, req_Pedimentos, req_Series));
                                    }
                                    //Copy And Paste
                                    CordinatesCharact.Add((IdMoventPast, Skgrptrpt6.RowIteration - 1));
                                    // Flushes the finished block to the sheet rows before the next
                                    // block's init row is buffered, which keeps the rows in order.
                                    Skgrptrpt6.ListOfArraysRows.AddRange(ListOfArraysWareHouse);
                                    ListOfArraysWareHouse = new List<object[]>();
                                    // The new init row refers to the row before the previous
                                    // block's entries, IdMoventPast - 1, which is that block's
                                    // init row.
                                    ArmInitWareHouse(item, IdMoventPast - 1, ref ListOfArraysWareHouse, ref Skgrptrpt6.RowIteration);//Init 
                                    IdMoventPast = Skgrptrpt6.RowIteration;
                                    ArmEntrada(item, ref ListOfArraysWareHouse, ref Skgrptrpt6.RowIteration);//Entrada
                                }
                            }
                            break;
                        default:
                            // Same cap handling as for grouped movements, except that a block
                            // still open is closed first.
                            if (Skgrptrpt6.RowIteration >= 1000000)
                            {
                                if (IdMoventPast != -1)
                                {
                                    CordinatesCharact.Add((IdMoventPast, Skgrptrpt6.RowIteration - 1));
                                    IdMoventPast = -1;
                                    Skgrptrpt6.ListOfArraysRows.AddRange(ListOfArraysWareHouse);
                                    ListOfArraysWareHouse = new List<object[]>();
                                }
                                //Return
                                if (WSpList.LastOrDefault().RowInitialValues == Skgrptrpt6.RowInitialTitles)
                                {
                                    cBreaker = true;
                                    if(IsCheked_PrintProduct_OnlyProductsWithMovement && !IsCheked_PrintProduct_OnlyProductsWithMovement_Insert)
                                    {
                                        UniqueSalidaComplex = (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, false, true, forIndex, (req_ExchangeRate, req_Pedimentos, req_Series));
                                        break;
                                    }
                                    UniqueSalidaComplex = (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, false, true, IndexGE, (req_ExchangeRate, req_Pedimentos, req_Series));
                                    break;
                                }
                                //No se pueden hacer más instrucciones si una WareHouse tiene más de 1mill de registros.
                                return (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, true, true, -1, (req_ExchangeRate, req_Pedimentos, req_Series));
                            }
                            // A non-grouped movement closes any open block. The buffered block
                            // rows are appended before its complete row is added.
                            if (IdMoventPast != -1)
                            {
                                CordinatesCharact.Add((IdMoventPast, Skgrptrpt6.RowIteration - 1));
                                Skgrptrpt6.ListOfArraysRows.AddRange(ListOfArraysWareHouse);
                                ListOfArraysWareHouse = new List<object[]>();
                                ArmComplete(item, IdMoventPast-1, ref Skgrptrpt6.ListOfArraysRows, ref Skgrptrpt6.RowIteration);
                                IdMoventPast = -1;
                            }
                            else
                            {
                                // With no open block, the complete row refers to the row directly
                                // above it.
                                ArmComplete(item, Skgrptrpt6.RowIteration -1, ref Skgrptrpt6.ListOfArraysRows, ref Skgrptrpt6.RowIteration);
                            }
                            //Control de requerimiento solicitados de valores
                            (bool, bool, bool) b_ControlRequireData = ControllerOfColumnsRequires(item.ExistenceControl);
                            // The flags are ORed across items, so one movement that needs exchange
                            // rate, pedimentos or series columns marks the whole warehouse.
                            // Grouped movements (2 and 3) do not update them.
                            req_ExchangeRate |= b_ControlRequireData.Item1;
                            req_Pedimentos |= b_ControlRequireData.Item2;
                            req_Series |= b_ControlRequireData.Item3;
                            break;
                    }
                    // Initial-inventory rows never reach this test, so a warehouse that has only
                    // initial rows keeps the flag false.
                    if (item.Units > 0 || item.UnitsHiden > 0) IsCheked_PrintProduct_OnlyProductsWithMovement_Insert |= breaker;
                }
                
                // Runs for every item, including the one that set cBreaker, so IndexGE ends one
                // past that item.
                IdMent = item.IdMovent;
                IndexGE++;
            }
            #region atributosFinales
            //Que se haya insertado los complex
            if (IdMoventPast != -1)
            {
                // Closes a grouped block still open when the items run out; without this its
                // buffered rows would never reach ListOfArraysRows.
                CordinatesCharact.Add((IdMoventPast, Skgrptrpt6.RowIteration - 1));
                IdMoventPast = -1;
                Skgrptrpt6.ListOfArraysRows.AddRange(ListOfArraysWareHouse);
                ListOfArraysWareHouse = new List<object[]>();
            }
            // Exactly one data row was written. With data at row 10, RowIteration is 11, and the
            // total row 11 gets zero entry and exit values and "=H10+F11-G11" as its balance.
            if (rowInitialDataWarehouse+1 == Skgrptrpt6.RowIteration)
            {
                Skgrptrpt6.ListOfArraysRows.Add(new object[] { "", "", "", "", "Total Almacén"
                        , "0", "0", string.Format("=H{0}+F{1}-G{2}", rowInitialDataWarehouse, Skgrptrpt6.RowIteration, Skgrptrpt6.RowIteration)
                        , "", "0","0", string.Format("=L{0}+J{1}-K{2}", rowInitialDataWarehouse, Skgrptrpt6.RowIteration, Skgrptrpt6.RowIteration) });
            }
            else
            {
                // Several rows: with data starting at row 10 and RowIteration at 15, column F
                // becomes "=SUM(F11:F14) - SUMIF($C11:$C14,"",F11:F14)", which leaves out rows
                // whose column C is blank. H becomes "=H10+F15-G15", the first row's balance plus
                // this row's totals.
                Skgrptrpt6.ListOfArraysRows.Add(new object[] { "", "", "", "", "Total Almacén"
                        , string.Format("=SUM(F{0}:F{1}) - SUMIF($C{2}:$C{3},\"\",F{4}:F{5})", rowInitialDataWarehouse + 1,Skgrptrpt6.RowIteration - 1, rowInitialDataWarehouse+1, Skgrptrpt6.RowIteration - 1, rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1)  //Total Entrada Cantidad 
                        , string.Format("=SUM(G{0}:G{1}) - SUMIF($C{2}:$C{3},\"\",G{4}:G{5})", rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1, rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1, rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1)  //Total Salida Cantidad 
                        , string.Format("=H{0}+F{1}-G{2}", rowInitialDataWarehouse, Skgrptrpt6.RowIteration, Skgrptrpt6.RowIteration)                        //Total Camtidad H
                        , ""
                        , string.Format("=SUM(J{0}:J{1}) - SUMIF($C{2}:$C{3},\"\",J{4}:J{5})", rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1, rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1, rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1)  //Total Entrada Micromonedas 
                        , string.Format("=SUM(K{0}:K{1}) - SUMIF($C{2}:$C{3},\"\",K{4}:K{5})", rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1, rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1, rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 1)  //Total Salida Micromonedas          
                        , string.Format("=L{0}+J{1}-K{2}", rowInitialDataWarehouse, Skgrptrpt6.RowIteration, Skgrptrpt6.RowIteration)                        //Total Microm
                });
            }
            // Accounts for the total row just added.
            Skgrptrpt6.RowIteration++;
            #endregion
            // Coordinates are recorded only for a block that stays on the sheet. When the
            // only-with-movement option is set and nothing qualified, the block is rolled back
            // instead.
            if (IsCheked_PrintProduct_OnlyProductsWithMovement)
            {
                if (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert)
                {
                    (int, int)? LastTitle = Skgrptrpt6.CoordinatesTitleEntityOrWareH?.LastOrDefault();
                    // When the previous title range ends on the row just before this block's first
                    // header row, that range is widened to end at RowInitialDataIteration + 2
                    // instead of adding a new one.
                    if (LastTitle?.Item2 + 1 == RowInitialDataIteration)
                        Skgrptrpt6.CoordinatesTitleEntityOrWareH[Skgrptrpt6.CoordinatesTitleEntityOrWareH.Count - 1] = (LastTitle.Value.Item1, RowInitialDataIteration + 2);
                    else
                        Skgrptrpt6.CoordinatesTitleEntityOrWareH.Add((RowInitialDataIteration - 1, RowInitialDataIteration + 2));
                    Skgrptrpt6.CoordinatesRowInitialInv.AddRange(CordinatesRowInitialInv);
                    Skgrptrpt6.CoordinatesCharact.AddRange(CordinatesCharact);
                    // From the first data row through the total row.
                    Skgrptrpt6.CoordinatesImportsTotEntityOrWareH.Add((rowInitialDataWarehouse, Skgrptrpt6.RowIteration - 1));
                    // Needs at least two rows between the first data row and the total row. With
                    // the first data row at 10 and the total at 13 (RowIteration 14), this adds
                    // (11, 12).
                    if (rowInitialDataWarehouse + 2 < Skgrptrpt6.RowIteration)
                        Skgrptrpt6.CoordinatesDataWareH.Add((rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 2));
                }
                else
                {
                    // Drops the header rows and every row of this block, then rewinds RowIteration
                    // so the next warehouse reuses these rows.
                    Skgrptrpt6.ListOfArraysRows.RemoveRange(rowInitialList, Skgrptrpt6.ListOfArraysRows.Count - rowInitialList);
                    Skgrptrpt6.RowIteration = RowInitialDataIteration;
                }
            }
            else
            {
                (int, int)? LastTitle = Skgrptrpt6.CoordinatesTitleEntityOrWareH?.LastOrDefault();
                if (LastTitle?.Item2 + 1 == RowInitialDataIteration)
                    Skgrptrpt6.CoordinatesTitleEntityOrWareH[Skgrptrpt6.CoordinatesTitleEntityOrWareH.Count - 1] = (LastTitle.Value.Item1, RowInitialDataIteration + 2);
                else
                    Skgrptrpt6.CoordinatesTitleEntityOrWareH.Add((RowInitialDataIteration - 1, RowInitialDataIteration + 2));
                Skgrptrpt6.CoordinatesRowInitialInv.AddRange(CordinatesRowInitialInv);
                Skgrptrpt6.CoordinatesCharact.AddRange(CordinatesCharact);
                Skgrptrpt6.CoordinatesImportsTotEntityOrWareH.Add((rowInitialDataWarehouse, Skgrptrpt6.RowIteration - 1));
                if (rowInitialDataWarehouse + 2 < Skgrptrpt6.RowIteration)
                    Skgrptrpt6.CoordinatesDataWareH.Add((rowInitialDataWarehouse + 1, Skgrptrpt6.RowIteration - 2));
            }
            // After a stop on the last sheet, the result captured at that moment is returned; its
            // insert flag does not include the item on which the stop happened.
            if (cBreaker)
            {
                return UniqueSalidaComplex;
            }
            else
            {
                return (IsCheked_PrintProduct_OnlyProductsWithMovement_Insert, false, false, -1, (req_ExchangeRate, req_Pedimentos, req_Series));
            }
        }

        /// <summary>
        /// Switches the progress indicator to indeterminate while the header sheet is built.
        /// </summary>
        void ShowGeneratingHeadersProgress()
        {
            IsIndeterminate = true;
            DescriptionLabelProgress = "Generando hoja con encabezados...";
        }

        void ShowInsertingDataProgress()
        {
            DescriptionLabelProgress = "Proceso 3 / 10 Insertando Datos";
        }

        // Workflow Excel
        void InsertDataMatrix()
        {
            // Copies each sheet's jagged rows into one rectangular array and writes it with a
            // single set_Value call. Elapsed time is written to the console.
            stopwatch.Start();
            var f = 1;
            foreach (var item in WSpList)
            {
                // Rows shorter than Columns leave null cells; cells beyond Columns are dropped by
                // the inner loop bound.
                object[,] ToExcel = new object[item.ListOfArraysRows.Count, item.Columns];
                for (var i = 0; i < ToExcel.GetLength(0); i++)
                {
                    for (var d = 0; d < item.ListOfArraysRows[i].Length && d < item.Columns; d++)
                    {
                        ToExcel[i, d] = item.ListOfArraysRows[i][d];
                    }
                }
                var ExcelColumName = GetExcelColumnName(item.Columns);
                // The row list is cleared and set to null before the write, so it cannot be used
                // again after this call.
                item.ListOfArraysRows.Clear();
                item.ListOfArraysRows = null;
                try
                {
                    // The target height equals the row count. RowInitialValues 8 with 100 rows
                    // gives a range from A8 to row 107 in the last column.
                    item.Worksheet.Range[string.Format("A{0}:{1}{2}",item.RowInitialValues, ExcelColumName, item.RowInitialValues + ToExcel.GetLength(0) -1), System.Type.Missing].set_Value(System.Type.Missing, ToExcel);
                }
                catch (COMException ef)
                {
                    // f is the 1-based sheet position in WSpList.
                    MessageBox.Show("Irregularidad en la inserción de la matriz de datos de la hoja " + string.Format("{0}", f) + "Excepción Message:" + ef.Message,
                                        "Inserción a Excel Fallida",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                    // Cancelling the global token makes the cancellation checks in FormatoSheet
                    // skip their steps, but the remaining sheets in this loop are still written.
                    CancelGlobalToken();
                }
                f++;
                ToExcel = null;
            }
            stopwatch.Stop();
            Console.WriteLine("Duración Transformar Matrix e Insertar:" + (stopwatch.ElapsedMilliseconds).ToString("N0"));
        }

        void ShowFormatoSheetProgress()
        {
            DescriptionLabelProgress = "Proceso 4 / 10 Aplicando Fórmulas y Estilos Globales";
        }

        /// <summary>
        /// Adds the "Total General" row at RowIteration + 1 plus number formats for each sheet.
        /// Every step is skipped once the global token is cancelled. Column positions come from the
        /// shared columnInUnits and columnInImports fields, not from the sheet.
        /// </summary>
        void FormatoSheet() 
        {
            foreach (WorksheetProperties item in WSpList)
            {
                string ExcelColumName;
                // Skipped when ColumnExchangeRate is not positive, which happens once
                // SettingColumnsIfTheyExists has set it to -1 and shifted it lower.
                if (item.ColumnExchangeRate > 0)
                {
                    ExcelColumName = GetExcelColumnName(item.ColumnExchangeRate);
                    if (!CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        Microsoft.Office.Interop.Excel.Range range2 = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ExcelColumName, item.RowInitialValues, ExcelColumName, item.RowIteration - 1)];
                        if (range2 != null)
                        {
                            range2.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                        }
                    }
                }
                var ExcelColumNameGreen = GetExcelColumnName(columnInUnits - 2);
                var ExcelColumNameGreen2 = GetExcelColumnName(columnInUnits - 1);
                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    // The label takes the two cells left of the units columns on the row below the
                    // last data row.
                    Microsoft.Office.Interop.Excel.Range range = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ExcelColumNameGreen, item.RowIteration + 1, ExcelColumNameGreen2, (item.RowIteration + 1))];
                    if (range != null)
                    {
                        range.Merge();
                        range.set_Value(System.Type.Missing, "Total General");
                    }
                }
                var ExcelColumnPlus = GetExcelColumnName(columnInUnits);
                var ExcelColumNameGreenPlus = GetExcelColumnName(columnInUnits + 2);
                var ExcelColumnPlus2 = GetExcelColumnName(columnInUnits - 1);
                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    Microsoft.Office.Interop.Excel.Range range3 = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ExcelColumnPlus, item.RowIteration + 1, ExcelColumNameGreenPlus, (item.RowIteration + 1))];
                    if (range3 != null)
                    {
                        // FormulaLocal is read in Excel's user locale, so the Spanish SUMAR.SI
                        // name depends on that locale. One relative formula across three cells
                        // makes each cell sum its own column over rows labelled "Total Producto"
                        // in the column left of the units.
                        range3.FormulaLocal = string.Format("=SUMAR.SI(${0}{1}:${2}{3},\"Total Producto\",{4}{5}:{6}{7})", ExcelColumnPlus2, item.RowInitialValues, ExcelColumnPlus2, (item.RowIteration - 1), ExcelColumnPlus, item.RowInitialValues, ExcelColumnPlus, (item.RowIteration - 1));
                    }
                }

                var ExcelColumNameMicromoneda = GetExcelColumnName(columnInImports);
                var ExcelColumNameMicromonedaPlus = GetExcelColumnName(columnInImports + 2);
                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    Microsoft.Office.Interop.Excel.Range range4 = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ExcelColumNameMicromoneda, item.RowIteration + 1, ExcelColumNameMicromonedaPlus, (item.RowIteration + 1))];
                    if (range4 != null)
                    {
                        // The criteria column is still the one left of the units columns; only the
                        // summed columns move to the import block.
                        range4.FormulaLocal = string.Format("=SUMAR.SI(${0}{1}:${2}{3},\"Total Producto\",{4}{5}:{6}{7})", ExcelColumnPlus2, item.RowInitialValues, ExcelColumnPlus2, (item.RowIteration - 1), ExcelColumNameMicromoneda, item.RowInitialValues, ExcelColumNameMicromoneda, (item.RowIteration - 1));
                    }
                }
                var ExcelColumNameColorFormat = GetExcelColumnName(columnInUnits - 2);
                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    Microsoft.Office.Interop.Excel.Range range7 = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ExcelColumNameColorFormat, item.RowIteration + 1, ExcelColumNameGreenPlus, (item.RowIteration + 1))];
                    if (range7 != null)
                    {
                        range7.Font.Bold = true;
                        range7.Borders.LineStyle = XlLineStyle.xlContinuous;
                    }
                }

                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    Microsoft.Office.Interop.Excel.Range range8 = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ExcelColumNameMicromoneda, item.RowIteration + 1, ExcelColumNameMicromonedaPlus, (item.RowIteration + 1))];
                    if (range8 != null)
                    {
                        range8.Font.Bold = true;
                        range8.Borders.LineStyle = XlLineStyle.xlContinuous;
                    }
                }

                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    // Covers the data rows and the Total General row of the three units columns.
                    Microsoft.Office.Interop.Excel.Range range5 = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ExcelColumnPlus, item.RowInitialValues, ExcelColumNameGreenPlus, (item.RowIteration + 1))];
                    if (range5 != null)
                    {
                        range5.NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                    }
                }
                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    // Starts one column left of columnInImports, so the column before the import
                    // block also gets currency format.
                    Microsoft.Office.Interop.Excel.Range range6 = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", GetExcelColumnName(columnInImports -1), item.RowInitialValues, ExcelColumNameMicromonedaPlus, (item.RowIteration + 1))];
                    if (range6 != null)
                    {
                        range6.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                    }
                }
                // COM errors while fitting columns, activating the sheet or freezing panes are
                // ignored, so a failure here does not stop the other sheets.
                try
                {
                    item.Worksheet.Columns.AutoFit();
                    item.Worksheet.Columns[3].ColumnWidth = 12;
                    item.Worksheet.Activate();
                    // Freezes the panes below row 7, so the rows above stay in view while
                    // scrolling.
                    app.ActiveWindow.SplitRow = 7;
                    app.ActiveWindow.FreezePanes = true;
                }
                catch (COMException)
                {

                }
            }
        }

        void ShowSettingColumnsProgress()
        {
            DescriptionLabelProgress = "Proceso 5 / 10 Evaluando Columnas Requeridas";
        }

        /// <summary>
        /// Deletes each sheet's unused column groups from the row above the data through the Total
        /// General row, then updates the stored column indexes and the column count to match.
        /// </summary>
        void SettingColumnsIfTheyExists()// Verifica la existencia en 5 el primero en 7 demás
        {
            foreach (WorksheetProperties item in WSpList)
            {
                // Six columns starting at ColumnPetition go, and the exchange-rate column is
                // disabled with it. The other stored columns are not shifted, so they sit left of
                // this group.
                if (!item.RequirePedimentos)//Desable Col y Entry/Dispatch
                {
                    string ColumnLetterInitial = GetExcelColumnName(item.ColumnPetition);
                    string ColumnLetterFinally = GetExcelColumnName(item.ColumnPetition + 5);
                    _ = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ColumnLetterInitial, item.RowInitialValues - 1, ColumnLetterFinally, item.RowIteration + 1), System.Type.Missing].Delete(System.Type.Missing);
                    item.ColumnExchangeRate = -1;
                    item.Columns -= 6;
                }
                // Deleting the series column shifts only the petition and exchange-rate indexes,
                // which lie to its right. After a pedimentos removal ColumnExchangeRate goes from
                // -1 to -2 and stays below the FormatoSheet check.
                if (!item.RequireSeries)//Desable Col y Entry/Dispatch
                {
                    string ColumnLetterInitial = GetExcelColumnName(item.ColumnSeries);
                    _ = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ColumnLetterInitial, item.RowInitialValues - 1, ColumnLetterInitial, item.RowIteration + 1), System.Type.Missing].Delete(System.Type.Missing);
                    item.ColumnExchangeRate--;
                    item.ColumnPetition--;
                    item.ColumnSeries = -1;
                    item.Columns -= 1;
                }
                // Lotes are the leftmost group, so two deleted columns shift every index to their
                // right. The groups are handled right to left, so each deletion never moves a
                // column that a later step still has to find.
                if (!item.RequireLotes)//Desable Col y Entry/Dispatch
                {
                    string ColumnLetterInitial = GetExcelColumnName(item.ColumnLote);
                    string ColumnLetterFinally = GetExcelColumnName(item.ColumnLote + 1);
                    _ = item.Worksheet.Range[string.Format("{0}{1}:{2}{3}", ColumnLetterInitial, item.RowInitialValues - 1, ColumnLetterFinally, item.RowIteration + 1), System.Type.Missing].Delete(System.Type.Missing);
                    item.ColumnExchangeRate -= 2;
                    item.ColumnPetition -= 2;
                    item.ColumnSeries -= 2;
                    item.ColumnLote = -1;
                    item.Columns -= 2;
                }
            }
        }
    }
}
