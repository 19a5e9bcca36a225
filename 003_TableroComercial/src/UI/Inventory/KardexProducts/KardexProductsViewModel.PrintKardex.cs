/*
 * Builds the summary section of one product for the Kardex Excel report as rows of cell values
 * plus row coordinates, and appends it to the worksheet currently being filled, adding a new
 * worksheet when that one is full. PrintSummaryAsync writes a four-row product title. It then
 * splits the product's rows into consecutive runs with the same warehouse id and passes each run
 * to DoOperationAndPrintKardexOrPrintSummary, which wraps the shared row counter and coordinate
 * lists in a block for DocumentAPressExcelEntityWareHouse. The flags returned for each run decide
 * whether the pass is kept, redone on a new sheet, or resumed on a new sheet from a returned
 * index. RowIteration, the row buffer and the coordinate lists are instance state shared by these
 * methods, and they are copied into the last entry of WSpList at the end of each kept pass.
 * AsyncAddWorkSheetJob prepares the properties of a newly added sheet and updates the progress
 * state of din on the UI thread.
 */
using TelneLin.SDKCom;
using Microsoft.Office.Interop.Excel;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Application = System.Windows.Application;
using System.Windows;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    #region Print Kardex
    internal partial class KardexProductsViewModel : ProductViewModelBase
    {
        /// <summary>
        /// Notices of the steps of the report, newest last.
        /// </summary>
        List<Exception> ExceptionStack = new List<Exception>();

        /// <summary>
        /// Messages waiting in the snack bar of the window; a step that ends takes the newest off.
        /// </summary>
        Stack<string> stackRowsExcel_CallBackSnackBar = new Stack<string>();

        /// <summary>
        /// Writes the section of one warehouse of the product (GroupEntity, whose first row is at
        /// IndexGE among the product's rows) from RowIteration on the rows and coordinates of the
        /// product being built.
        /// </summary>
        private (bool, bool, bool, int, (bool, bool, bool)) DoOperationAndPrintKardexOrPrintSummary(List<Entities.Domain.Kardex> GroupEntity, int IndexGE)
        {
            // The block is filled from the current row counter and from the row and coordinate
            // lists of this pass, so the warehouse section continues where the previous section of
            // the product ended.
            SKGRPTRPT6 block = new SKGRPTRPT6
            {
                RowIteration = RowIteration,
                RowInitialTitles = RowInitialTitles,
                ListOfArraysRows = ListOfArraysRows,
                CoordinatesTitleEntityOrWareH = CoordinatesTitleEntityOrWareH,
                CoordinatesRowInitialInv = CoordinatesRowInitialInv,
                CoordinatesCharact = CoordinatesCharact,
                CoordinatesImportsTotEntityOrWareH = CoordinatesImportsTotEntityOrWareH,
                CoordinatesDataWareH = CoordinatesDataWareH
            };
            var result = DocumentAPressExcelEntityWareHouse(GroupEntity, IndexGE, ref block);
            // Only the row counter is read back from the block, and the next warehouse section or
            // the product total starts at this row.
            RowIteration = block.RowIteration;
            // The tuple is handed back unchanged. PrintSummaryAsync reads its second item as a
            // request to redo the pass on a new sheet, AddInList as a request to resume on a new
            // sheet from INDICE, and the first item as the signal that the product gets a total
            // row.
            return result;
        }

        /// <summary>
        /// Writes one product into the last worksheet of WSpList, taking the title data from
        /// GroupEntity[0] and splitting the remaining work by warehouse.
        /// </summary>
        private async Task PrintSummaryAsync(List<Entities.Domain.Kardex> GroupEntity)
        {
            // A null or empty list writes nothing, not even the product title.
            if (GroupEntity == null || GroupEntity.Count == 0)
            {
                return;
            }
            this.ListOfArraysRows = new();
            this.CoordinatesDataWareH = new List<(int RowI, int RowF)>();
            this.CoordinatesCharact = new List<(int CharactI, int CharactF)>();
            this.CoordinatesTitleEntityOrWareH = new List<(int RowI, int RowF)>();
            this.CoordinatesImportsTotEntityOrWareH = new List<(int RowI, int RowF)>();
            this.CoordinatesRowInitialInv = new List<int>();
            // IniSearch is the first index of GroupEntity that a pass reads, and it moves forward
            // only when a section asks to resume on a new sheet.
            bool RepeatWs = false;
            int IniSearch = 0;
            bool CanIterate = false;
            // CanSaveResults is declared outside the loop and is set by each section that is
            // written; it decides whether the buffers of a pass are appended to the sheet.
            bool CanSaveResults = false;
            // A sheet whose counter has reached 1,000,000 takes no new product, which stays under
            // the 1,048,576 rows an Excel worksheet can hold.
            if (WSpList[WSpList.Count - 1].RowIteration >= 1000000)
            {
                RepeatWs = true;
            }
            // Each pass writes the product from IniSearch onward on the last sheet. The loop ends
            // after a pass unless a section set CanIterate, and every branch that sets it also
            // requests a new sheet.
            while (true)
            {
                if (CanIterate)
                {
                    CanIterate = false;
                }
                if (RepeatWs)
                {
                    // Worksheets.Add with After places the new sheet after the current last sheet,
                    // and the new entry becomes the last one in WSpList, so every later read of
                    // WSpList[WSpList.Count - 1] targets it.
                    WSpList.Add(await AsyncAddWorkSheetJob(new WorksheetProperties(), (Worksheet)din.wb.Worksheets.Add(After: din.wb.Sheets[din.wb.Sheets.Count])));
                    RepeatWs = false;
                }
                // Rows are counted from where the target sheet ended, and all buffers start empty,
                // so a discarded pass leaves nothing behind.
                RowIteration = WSpList[WSpList.Count - 1].RowIteration;
                this.ListOfArraysRows = new();
                this.CoordinatesDataWareH = new List<(int RowI, int RowF)>();
                this.CoordinatesCharact = new List<(int CharactI, int CharactF)>();
                this.CoordinatesTitleEntityOrWareH = new List<(int RowI, int RowF)>();
                this.CoordinatesImportsTotEntityOrWareH = new List<(int RowI, int RowF)>();
                this.CoordinatesRowInitialInv = new List<int>();
                List<(bool, bool, bool)> coordinatesEntryOrTraspPeding = new();
                RowInitialTitles = RowIteration;
                #region Título de Producto
                // The product code goes through NormaliceTextCodesForExcel, and name, costing
                // method and unit fall back to an empty cell when null.
                ListOfArraysRows.Add(new object[]
                {
                    "Producto", "", UtilitiesForExcel.NormaliceTextCodesForExcel(GroupEntity[0].ProductCode)
                }
                );
                ListOfArraysRows.Add(new object[]
                {
                    "Nombre", "", GroupEntity[0].ProductName ?? ""
                }
                );
                ListOfArraysRows.Add(new object[]
                {
                    "Método de costeo", "", UtilitiesForExcel.GetDescriptionMethodCost(GroupEntity[0].CostingMethod) ?? ""
                }
                );
                ListOfArraysRows.Add(new object[]
                {
                    "Unidad", "", GroupEntity[0].Abbreviation ?? ""
                }
                );
                // The title spans RowInitialTitles to RowInitialTitles + 3; with RowIteration at
                // 50 it covers rows 50 to 53, and the first warehouse starts at 54.
                CoordinatesTitleEntityOrWareH.Add(new(RowInitialTitles, RowInitialTitles + 3));
                RowIteration += 4;
                #endregion
                // keyTbEnt marks the first row after the title, and the product total sums the
                // rows between it and the final counter.
                int keyTbEnt = RowIteration;
                bool CanDelTitleProd = false;
                // Unless the first row has IdWareHouse -1, it opens the first section through the
                // last else branch.
                int KeyIDEntityAnt = -1;
                List<Entities.Domain.Kardex> listTransacInventory = new();
                // IndexIniInnerIteration holds the index in GroupEntity of the first row of the
                // current section.
                var IndexIniInnerIteration = -1;
                for (int INDICE = IniSearch; INDICE < GroupEntity.Count; INDICE++)
                {
                    var item = GroupEntity[INDICE];
                    // Rows are grouped only while consecutive rows share IdWareHouse, so a
                    // warehouse that reappears after another warehouse forms a separate section.
                    if (item.IdWareHouse == KeyIDEntityAnt)
                    {
                        listTransacInventory.Add(item);
                        continue;
                    }
                    // A change of warehouse writes the collected section before the current row
                    // starts the next one.
                    if (listTransacInventory.Count > 0)
                    {
                        (bool _CanDelTitleProd, bool _RepeatWs, bool AddInList, int INDICE, (bool, bool, bool) entry_TNInv_Or_SNTransfAv_Or_total_cost) itemCall = DoOperationAndPrintKardexOrPrintSummary(listTransacInventory, IndexIniInnerIteration);
                        // The second flag discards the whole pass, including sections already
                        // written in it, and repeats it on a new sheet from the same IniSearch.
                        if (itemCall.Item2)
                        {
                            RepeatWs = true;
                            CanIterate = true;
                            CanSaveResults = false;
                            // Emptying the list before the break keeps the block after the loop
                            // from writing this section a second time.
                            listTransacInventory = new();
                            break;
                        }
                        else if (itemCall.AddInList)
                        {
                            // AddInList keeps what this pass wrote and resumes on a new sheet at
                            // the returned INDICE instead of at the current row.
                            RepeatWs = true;
                            CanIterate = true;
                            CanSaveResults = true;
                            // The flag is OR-ed, so a single warehouse that sets it is enough for
                            // the product to get its total.
                            CanDelTitleProd = CanDelTitleProd || itemCall._CanDelTitleProd;
                            IniSearch = itemCall.INDICE;
                            coordinatesEntryOrTraspPeding.Add(itemCall.entry_TNInv_Or_SNTransfAv_Or_total_cost);
                            listTransacInventory = new();
                            break;
                        }
                        else
                        {
                            // The section fitted, so the current row opens the next section on the
                            // same sheet.
                            CanIterate = false;
                            CanSaveResults = true;
                            CanDelTitleProd = CanDelTitleProd || itemCall._CanDelTitleProd;
                            KeyIDEntityAnt = item.IdWareHouse;
                            listTransacInventory = new() { item };
                            IndexIniInnerIteration = INDICE;
                            coordinatesEntryOrTraspPeding.Add(itemCall.entry_TNInv_Or_SNTransfAv_Or_total_cost);
                        }
                    }
                    else
                    {
                        KeyIDEntityAnt = item.IdWareHouse;
                        listTransacInventory = new() { item };
                        IndexIniInnerIteration = INDICE;
                    }
                }
                // Writes the last section. This is reached with rows only when the loop ran to the
                // end, because each break empties the list first.
                if (listTransacInventory.Count > 0)
                {
                    (bool _CanDelTitleProd, bool _RepeatWs, bool AddInList, int INDICE, (bool, bool, bool) entry_TNInv_Or_SNTransfAv_Or_total_cost) itemCall = DoOperationAndPrintKardexOrPrintSummary(listTransacInventory, IndexIniInnerIteration);
                    if (itemCall.Item2)
                    {
                        RepeatWs = true;
                        CanIterate = true;
                        CanSaveResults = false;
                        listTransacInventory = new();
                    }
                    else if (itemCall.AddInList)
                    {
                        RepeatWs = true;
                        CanIterate = true;
                        CanSaveResults = true;
                        CanDelTitleProd = CanDelTitleProd || itemCall._CanDelTitleProd;
                        IniSearch = itemCall.INDICE;
                        listTransacInventory = new();
                        coordinatesEntryOrTraspPeding.Add(itemCall.entry_TNInv_Or_SNTransfAv_Or_total_cost);
                    }
                    else
                    {
                        CanIterate = false;
                        CanSaveResults = true;
                        CanDelTitleProd = CanDelTitleProd || itemCall._CanDelTitleProd;
                        coordinatesEntryOrTraspPeding.Add(itemCall.entry_TNInv_Or_SNTransfAv_Or_total_cost);
                    }

                }
                // Nothing from a discarded pass reaches the sheet, because the buffers are rebuilt
                // at the start of the next pass.
                if (CanSaveResults)
                {
                    if (CanDelTitleProd)
                    {
                        // If no row was written after the title, the SUMIF range would run
                        // backward, so zeros are written instead.
                        if (keyTbEnt == RowIteration)
                        {
                            ListOfArraysRows.Add(new object[] {
                                "", "", "", "", "Total Producto", "0", "0","0", "", "0", "0", "0"
                            });
                        }
                        else
                        {
                            ListOfArraysRows.Add(
                                new object[] {
                                    "", "", "", "", "Total Producto",
                                    $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",F{keyTbEnt+1}:F{RowIteration-1})",
                                    $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",G{keyTbEnt+1}:G{RowIteration-1})",
                                    $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",H{keyTbEnt+1}:H{RowIteration-1})", "",
                                    $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",J{keyTbEnt+1}:J{RowIteration-1})",
                                    $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",K{keyTbEnt+1}:K{RowIteration-1})",
                                    $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",L{keyTbEnt+1}:L{RowIteration-1})"
                                }
                            );
                        }
                        // The pair runs from keyTbEnt to the row of the total itself, recorded
                        // before the counter moves past it.
                        CoordinatesImportsTotEntityOrWareH.Add(new(keyTbEnt, RowIteration));
                        RowIteration++;
                    }
                    else
                    {
                        #region Remover Títulos Producto
                        // When only products with movement are printed and no section set the
                        // flag, the title added at the start of this pass is taken back, so the
                        // product's title does not appear.
                        if (IsCheked_PrintProduct_OnlyProductsWithMovement)
                        {
                            // The title rows sit at indexes 0 to 3 because the buffers were
                            // emptied at the start of the pass and the title was added first.
                            ListOfArraysRows.RemoveRange(0, 4);
                            CoordinatesTitleEntityOrWareH.RemoveAt(CoordinatesTitleEntityOrWareH.Count - 1);
                            RowIteration -= 4;
                        }
                        else
                        {
                            if (keyTbEnt == RowIteration)
                            {
                                ListOfArraysRows.Add(new object[] {
                                    "", "", "", "", "Total Producto", "0", "0","0", "", "0", "0", "0"
                                });
                            }
                            else
                            {
                                ListOfArraysRows.Add(
                                    new object[] {
                                        "", "", "", "", "Total Producto",
                                        $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",F{keyTbEnt+1}:F{RowIteration-1})",
                                        $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",G{keyTbEnt+1}:G{RowIteration-1})",
                                        $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",H{keyTbEnt+1}:H{RowIteration-1})", "",
                                        $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",J{keyTbEnt+1}:J{RowIteration-1})",
                                        $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",K{keyTbEnt+1}:K{RowIteration-1})",
                                        $"=SUMIF($E{keyTbEnt+1}:$E{RowIteration-1},\"Total Almacen\",L{keyTbEnt+1}:L{RowIteration-1})"
                                    }
                                );
                            }
                            CoordinatesImportsTotEntityOrWareH.Add(new(keyTbEnt, RowIteration));
                            RowIteration++;
                        }
                        #endregion
                    }
                    coordinatesEntryOrTraspPeding.ForEach((item) =>
                    {
                        _ = 0;
                    });
                    #region Retornar guardar resultados
                    // The pass is appended to the last sheet's own lists, and CoordinatesDataWareH
                    // and CoordinatesTitleEntityOrWareH go into the sheet's entity lists of the
                    // same shape.
                    WSpList[WSpList.Count - 1].RowIteration = RowIteration;
                    WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfArraysRows);
                    WSpList[WSpList.Count - 1].CoordinatesDataEntity.AddRange(CoordinatesDataWareH);
                    WSpList[WSpList.Count - 1].CoordinatesCharact.AddRange(CoordinatesCharact);
                    WSpList[WSpList.Count - 1].CoordinatesTitleEntity.AddRange(CoordinatesTitleEntityOrWareH);
                    WSpList[WSpList.Count - 1].CoordinatesImportsTotEntity.AddRange(CoordinatesImportsTotEntityOrWareH);
                    WSpList[WSpList.Count - 1].CoordinatesRowInitialInv.AddRange(CoordinatesRowInitialInv);
                    #endregion
                }
                // Without a request for a new sheet, the product is finished.
                if (!CanIterate) { break; }
            }
        }
        /// <summary>
        /// Fills WSpParam for a worksheet just added to the workbook and starts its counter at
        /// RowInitialValues. While a notice for the report's step list is recorded, the progress
        /// bar shows an indeterminate state.
        /// </summary>
        private async Task<WorksheetProperties> AsyncAddWorkSheetJob(WorksheetProperties WSpParam, Worksheet wsAdd)
        {
            string ProductIni = string.Empty;
            string ProductFin = string.Empty;
            string StoreIni = string.Empty;
            string StoreFin = string.Empty;
            // The previous progress state is read first so it can be restored once the sheet is
            // ready.
            var previewLabel = din.DescriptionLabelProgress;
            var previewIndeterminate = din.IsIndeterminate;
            WSpParam.Worksheet = wsAdd;
            WSpParam.RowInitialValues = RowInitialValues;
            WSpParam.RowIteration = RowInitialValues;
            // Progress properties of din are changed through Application.Current.Dispatcher, the
            // thread of the WPF window.
            Application.Current.Dispatcher.Invoke(new Action(() => { din.IsIndeterminate = true; }));
            try
            {
                // If din.CancelTokenGlobal is already cancelled, the task does not start and
                // awaiting it throws TaskCanceledException. That exception is caught below, so the
                // sheet is still returned.
                await Task.Run(() =>
                {
                    try
                    {
                        // The notice is added through the dispatcher because the code runs inside
                        // Task.Run, and any failure while adding it is swallowed.
                        Application.Current.Dispatcher.Invoke(new Action(() => { ExceptionStack.Add(new Exception("Integración de plantilla de Kardex del producto " + ProductIni)); }));
                    }
                    catch
                    {
                        _ = 0;
                    }
                },
                din.CancelTokenGlobal.Token);
            }
            catch (TaskCanceledException)
            {
                Console.WriteLine("Se cancelo generación de títulos en reporte kardex por almacén");
            }
            // After the wait, the newest snack bar message of din is removed if there is one, and
            // the indeterminate flag goes back to its value from before the call.
            await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                if (din.stackRowsExcel_CallBackSnackBar.Count != 0)
                {
                    din.stackRowsExcel_CallBackSnackBar.Pop();
                }
                din.IsIndeterminate = previewIndeterminate;
            }));
            // The object that was passed in is returned, now holding the sheet and its start rows,
            // and PrintSummaryAsync appends it to WSpList.
            return WSpParam;
        }
    }
    #endregion
}
