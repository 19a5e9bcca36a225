/*
 * Builds the row data for a purchase report grouped by product or by supplier, then writes a
 * worksheet's buffered rows to Excel. GeneratePartTitles takes one group and lays out a header,
 * the detail rows and a total row, starting at the last sheet's RowIteration. It then commits both
 * the object arrays and the row ranges they fill to the last WorksheetProperties in WSpList,
 * opening a new sheet at a 1,000,000-row threshold. WriteSingleSheetAsync takes a
 * WorksheetProperties filled this way, writes its ListOfArraysRows in one batch, colours the
 * recorded data ranges, computes the import rows and freezes the sheet's top rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain.Utilities;
using Excel = Microsoft.Office.Interop.Excel;


namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    partial class PurchaseReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// Everything for the group is buffered locally and touches the sheet's lists only after
        /// the loop, so a rollover mid-group can move the whole group to a new sheet. A null or
        /// empty group changes nothing. IsChecked_Grouped_Product is tested before
        /// IsChecked_Grouped_Supplier; with neither set, no header rows are produced and the total
        /// label is empty.
        /// </summary>
        private async Task GeneratePartTitles(List<MovementDetail> GroupEntity)
        {
            var RequiresOf_Partida = false;
            if (GroupEntity != null)
            {
                if (GroupEntity.Count > 0)
                {
                    // Checked before any row is built: if fewer than five rows remain below the
                    // 1,000,000 threshold, the group starts on a new sheet added after the
                    // workbook's last sheet, and later reads of WSpList[WSpList.Count - 1] refer
                    // to that sheet.
                    if (WSpList[WSpList.Count - 1].RowIteration + 5 >= 1000000)
                    {
                        //*** Agrear nueva hoja
                        var aux = WSpList;
                        aux.Add(await CreateANewWorksheetAndGetSpreadsheet(new WorksheetProperties(), cwm.wb.Worksheets.Add(After: cwm.wb.Sheets[cwm.wb.Sheets.Count])));
                        aux = null;
                    }
                    // ListOfArraysRowsEntitbleTitles holds the group header rows,
                    // ListOfArraysRowCharact the open characteristic block, and
                    // ListOfArraysRowCharactTitles every closed block and plain detail row in
                    // sheet order. The four range lists hold first and last rows for blocks,
                    // header, data and data-plus-total.
                    List<Object[]> ListOfArraysRowsEntitbleTitles = new List<Object[]>(), ListOfArraysRowCharact = new List<Object[]>(), ListOfArraysRowCharactTitles = new List<Object[]>();
                    List<(int iniRow, int finRow)> TitlesRowsCharactEntity = new List<(int iniRow, int finRow)>(), TitleRowsEntity = new List<(int iniRow, int finRow)>(), DatosRowsEntity = new List<(int iniRow, int finRow)>(), ImportsRowsEntity = new List<(int iniRow, int finRow)>();
                    // SrowAux is the next free sheet row; it also advances inside the Agregar
                    // helpers through their ref parameter.
                    var SrowAux = WSpList[WSpList.Count - 1].RowIteration;

                    List<(bool require_ser, bool require_ped, bool require_lot)> reqs = new List<(bool require_ser, bool require_ped, bool require_lot)>();
                    bool RequireSeries = false;
                    bool RequirePedimentos = false;
                    bool RequireLotes = false;

                    // The row where the group began; the rollover test uses it, so a group that
                    // starts at the sheet's first data row is not moved.
                    var RowsCoordinateInitialImport = SrowAux;

                    // -1 means no characteristic block is open; otherwise this is the row where
                    // the open block's data begins.
                    int SrowAux_Charact = -1;
                    if (IsChecked_Grouped_Product)
                    {
                        // The product header takes three rows: with SrowAux at 10 the range is
                        // (10, 12) and data starts at 13. The supplier header takes two rows, (10,
                        // 11), with data at 12.
                        TitleRowsEntity.Add((SrowAux, SrowAux + 2));
                        ListOfArraysRowsEntitbleTitles.Add(new object[] { "Código", "", UtilitiesForExcel.NormaliceTextCodesForExcel(GroupEntity.First().ProductCode) });
                        ListOfArraysRowsEntitbleTitles.Add(new object[] { "Producto", "", GroupEntity.First().ProductName });
                        ListOfArraysRowsEntitbleTitles.Add(new object[] { "Unidad de Medida", "", GroupEntity.First().Abbreviation });
                        SrowAux += 3;
                    }
                    else if (IsChecked_Grouped_Supplier)
                    {
                        TitleRowsEntity.Add((SrowAux, SrowAux + 1));
                        ListOfArraysRowsEntitbleTitles.Add(new object[] { "Código", "", UtilitiesForExcel.NormaliceTextCodesForExcel(GroupEntity.First().CodeCustumerProvider) });
                        ListOfArraysRowsEntitbleTitles.Add(new object[] { "Proveedor", "", GroupEntity.First().NameCustumerProvider });
                        SrowAux += 2;
                    }

                    // IdMovent of the previous item, or -1 before the first; it lets consecutive
                    // items of the same movement be written as continuation rows.
                    var exCharact = -1;
                    // First data row after the header; the data and imports ranges start here.
                    var SrowAuxIni = SrowAux;
                    bool _isanyChange = false;
                    foreach (var item in GroupEntity)
                    {
                        if ((SrowAux >= 1000000) && (RowsCoordinateInitialImport > WSpList[WSpList.Count - 1].RowInitialValues))
                        {
                            //Agregar nueva hoja
                            if (ListOfArraysRowsEntitbleTitles.Count + ListOfArraysRowCharactTitles.Count + ListOfArraysRowCharact.Count <= (1000000 - WSpList[WSpList.Count - 1].RowInitialValues))
                            {
                                var aux = WSpList;
                                aux.Add(await CreateANewWorksheetAndGetSpreadsheet(new WorksheetProperties(), cwm.wb.Worksheets.Add(After: cwm.wb.Sheets[cwm.wb.Sheets.Count])));
                                aux = null;

                                // Rows buffered for the group on the old sheet are carried to the
                                // new sheet, shifted below the group header rebuilt at its top, so
                                // the header repeats on each sheet the group spans.
                                var rowsShift = WSpList[WSpList.Count - 1].RowIteration - RowsCoordinateInitialImport;
                                // Example: a group begun at row 999,000, a new sheet whose
                                // RowIteration is 10 and 500 data rows buffered give a rowsShift
                                // of -998,990 and a rowsCarried of 500.
                                var rowsCarried = SrowAux - SrowAuxIni;
                                RowsCoordinateInitialImport += rowsShift;
                                RequireSeries = false;
                                RequirePedimentos = false;
                                RequireLotes = false;
                                // The open block's start and all closed block ranges move by the
                                // same shift, so they stay aligned with the carried rows; nothing
                                // of this group had been recorded on the old sheet.
                                if (SrowAux_Charact != -1) SrowAux_Charact += rowsShift;
                                SrowAux = WSpList[WSpList.Count - 1].RowIteration;
                                exCharact = -1;

                                TitlesRowsCharactEntity = TitlesRowsCharactEntity.Select(r => (iniRow: r.iniRow + rowsShift, finRow: r.finRow + rowsShift)).ToList();
                                TitleRowsEntity = new List<(int iniRow, int finRow)>();
                                ListOfArraysRowsEntitbleTitles = new List<Object[]>();

                                if (IsChecked_Grouped_Product)
                                {
                                    TitleRowsEntity.Add((SrowAux, SrowAux + 2));
                                    ListOfArraysRowsEntitbleTitles.Add(new object[] { "Código", "", UtilitiesForExcel.NormaliceTextCodesForExcel(GroupEntity.First().ProductCode) });
                                    ListOfArraysRowsEntitbleTitles.Add(new object[] { "Producto", "", GroupEntity.First().ProductName });
                                    ListOfArraysRowsEntitbleTitles.Add(new object[] { "Unidad de Medida", "", GroupEntity.First().Abbreviation });
                                    SrowAux += 3;
                                }
                                else if (IsChecked_Grouped_Supplier)
                                {
                                    TitleRowsEntity.Add((SrowAux, SrowAux + 1));
                                    ListOfArraysRowsEntitbleTitles.Add(new object[] { "Código", "", UtilitiesForExcel.NormaliceTextCodesForExcel(GroupEntity.First().CodeCustumerProvider) });
                                    ListOfArraysRowsEntitbleTitles.Add(new object[] { "Proveedor", "", GroupEntity.First().NameCustumerProvider });
                                    SrowAux += 2;
                                }
                                // Continuing the example with a product header at rows 10 to 12,
                                // SrowAuxIni becomes 13 and SrowAux 513, just past the carried
                                // rows.
                                SrowAuxIni = SrowAux;
                                SrowAux += rowsCarried;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Se encontró un producto mas grande que el area de datos");
                                break;
                            }
                        }
                        switch (item.ExistenceControl)//2.-con series;3.-con numero se serie
                        {
                            case 2:
                            case 3:
                                // A repeated IdMovent adds another row to the open block; a new
                                // IdMovent starts a block with a title row from
                                // AgregarTituloCharact.
                                if (item.IdMovent == exCharact)
                                { AgregarDatosEntity(item, ref ListOfArraysRowCharact, ref SrowAux); }
                                else
                                {
                                    if (SrowAux_Charact == -1)
                                    { //Nueva caracteristica
                                        ListOfArraysRowCharact = new List<Object[]>();
                                        AgregarTituloCharact(item, ref ListOfArraysRowCharact, ref SrowAux);
                                        SrowAux_Charact = SrowAux;

                                        AgregarDatosEntity(item, ref ListOfArraysRowCharact, ref SrowAux);
                                    }
                                    else
                                    {//Una caracteristica ya fue agregada pero se debe a cambiar
                                        // Closes the previous block: its range runs from its data
                                        // start to the last row written, and its rows join
                                        // ListOfArraysRowCharactTitles in order before the new
                                        // block begins.
                                        TitlesRowsCharactEntity.Add((SrowAux_Charact, SrowAux - 1));
                                        ListOfArraysRowCharactTitles.AddRange(ListOfArraysRowCharact);
                                        ListOfArraysRowCharact = new List<Object[]>();

                                        SrowAux_Charact = -1;
                                        AgregarTituloCharact(item, ref ListOfArraysRowCharact, ref SrowAux);
                                        SrowAux_Charact = SrowAux;

                                        AgregarDatosEntity(item, ref ListOfArraysRowCharact, ref SrowAux);
                                    }
                                }
                                break;
                            default:
                                // Once the group has produced rows, an open characteristic block
                                // is closed before a plain row is appended, so block ranges never
                                // take in plain rows. A row whose IdMovent matches the previous
                                // item's goes through AgregarDatosEntityWithoutDescription.
                                if (_isanyChange == true)
                                {
                                    if (((SrowAux_Charact != -1) && (_isanyChange == true)))
                                    {
                                        TitlesRowsCharactEntity.Add((SrowAux_Charact, SrowAux - 1));
                                        ListOfArraysRowCharactTitles.AddRange(ListOfArraysRowCharact);
                                        ListOfArraysRowCharact = new List<Object[]>();
                                        SrowAux_Charact = -1;
                                    }
                                    if (item.IdMovent == exCharact)
                                    { AgregarDatosEntityWithoutDescription(item, ref ListOfArraysRowCharactTitles, ref SrowAux); }
                                    else
                                    { AgregarDatosEntityGroup_R(item, ref ListOfArraysRowCharactTitles, ref SrowAux); }
                                }
                                else
                                { AgregarDatosEntityGroup_R(item, ref ListOfArraysRowCharactTitles, ref SrowAux); }
                                // Only items handled by this default branch add column
                                // requirements; characteristic items add none.
                                reqs.Add(cwm.ControllerOfColumnsRequires(item.ExistenceControl));
                                break;
                        }
                        exCharact = item.IdMovent;
                        // True once any row has been buffered after the header.
                        _isanyChange = SrowAux > SrowAuxIni;
                    };
                    // The flags collected in reqs are merged after the loop, and a block still
                    // open at the end is closed as it would be inside the loop.
                    if (_isanyChange == true)
                    {
                        //Cuando se lee una fila normal, reajustamos las caracteristica por si algun totla fue afectado
                        reqs.ForEach(x =>
                        {
                            RequireSeries |= x.require_ser;
                            RequirePedimentos |= x.require_ped;
                            RequireLotes |= x.require_lot;
                        });
                        if (SrowAux_Charact != -1)
                        {
                            TitlesRowsCharactEntity.Add((SrowAux_Charact, SrowAux - 1));
                            ListOfArraysRowCharactTitles.AddRange(ListOfArraysRowCharact);
                            ListOfArraysRowCharact = new List<Object[]>();
                            SrowAux_Charact = -1;
                        }
                    }

                    //Totales del entity
                    DatosRowsEntity.Add((SrowAuxIni, SrowAux - 1));
                    ImportsRowsEntity.Add((SrowAuxIni, SrowAux));
                    string TotDescrip = string.Empty;
                    if (IsChecked_Grouped_Product)
                    { TotDescrip = "Total Producto"; }
                    else if (IsChecked_Grouped_Supplier)
                    { TotDescrip = "Total Proveedor"; }
                    // The total label follows four empty cells plus one per entry in
                    // listOfDocumentPlus and listOfMovementPlus; with two and one entries it lands
                    // in the eighth cell.
                    var RowTemp = new List<object> { "", "", "", "" };
                    listOfDocumentPlus.ForEach(x => RowTemp.Add(""));
                    listOfMovementPlus.ForEach(x => RowTemp.Add(""));
                    RowTemp.Add(TotDescrip);
                    ListOfArraysRowCharactTitles.Add(RowTemp.ToArray());

                    SrowAux++;

                    // Committed to whichever sheet is last after any rollover, and RowIteration
                    // moves past the total row so the next group starts directly below.
                    WSpList[WSpList.Count - 1].CoordinatesCharact.AddRange(TitlesRowsCharactEntity);
                    WSpList[WSpList.Count - 1].CoordinatesTitleEntity.AddRange(TitleRowsEntity);
                    WSpList[WSpList.Count - 1].CoordinatesDataEntity.AddRange(DatosRowsEntity);
                    WSpList[WSpList.Count - 1].CoordinatesImportsTotEntity.AddRange(ImportsRowsEntity);
                    WSpList[WSpList.Count - 1].RowIteration = SrowAux;

                    // With OR, a flag stays set once any group on the sheet has required it.
                    WSpList[WSpList.Count - 1].RequireSeries |= RequireSeries;
                    WSpList[WSpList.Count - 1].RequirePedimentos |= RequirePedimentos;
                    WSpList[WSpList.Count - 1].RequireLotes |= RequireLotes;

                    // Header rows are appended before body rows, matching their order on the
                    // sheet, because ListOfArraysRows is written as one contiguous batch.
                    WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfArraysRowsEntitbleTitles);
                    WSpList[WSpList.Count - 1].ListOfArraysRows.AddRange(ListOfArraysRowCharactTitles);
                }
            }
        }

        /// <summary>
        /// Fills WSpParam with the worksheet and starting rows, writes and formats its rows, and
        /// returns that same object. The progress label and indeterminate state are captured first
        /// and restored at the end.
        /// </summary>
        private async Task<WorksheetProperties> WriteSingleSheetAsync(Excel.Worksheet wsAdd, bool is_mul, bool is_static, WorksheetProperties WSpParam)
        {
            string ProductIni = string.Empty, ProductFin = string.Empty, CustomerIni = string.Empty, CustomerFin = string.Empty;
            var previewLabel = cwm.DescriptionLabelProgress;
            var previewIndeterminate = cwm.IsIndeterminate;
            WSpParam.Worksheet = wsAdd;
            WSpParam.RowInitialValues = RowInitialValues;
            WSpParam.RowIteration = RowInitialValues;
            var count = 0;
            // Progress is set through the UI dispatcher, here to zero out of
            // ListMovementsDetail.Count.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => 
            {
                cwm.SetValueProgress(count, ListMovementsDetail.Count);
            });

            #region "Creamos los titulos"
            // A cancellation from the global token is caught and only logged; the method still
            // freezes panes and returns WSpParam.
            try
            {
                await Task.Run(() => 
                {
                    //Creamos los titulos -- IsGDol
                    if (WSpParam.WorksheetAsVariable != null && WSpParam.ListOfArraysRows != null)
                    {
                        if (WSpParam.ListOfArraysRows.Count > 0)
                        {
                            // Rows are written from column 1, from column 3 when grouped by
                            // supplier, or from column 4 when grouped by product.
                            var indexColumnIni = 1;
                            if (IsChecked_Grouped_Supplier) indexColumnIni += 2;
                            else if (IsChecked_Grouped_Product) indexColumnIni += 3;

                            // Paired with GetResultBatchProcesingSheet at the end of this task, so
                            // the colouring and import calculation run between the two calls.
                            WSpParam.ControlFormatSheet.BeginInvokeBatchProcesingSheet(WSpParam.ListOfArraysRows, indexColumnIni);
                        }
                    }

                    //Damos formato a las celdas del sheet
                    if (WSpParam.CoordinatesDataEntity.Count > 0)
                    { WSpParam.CoordinatesDataEntity.ForEach(x => ControlFormatSheet.ColorFormatSheetToData((Excel._Worksheet)WSpParam.WorksheetAsVariable, ControlFormatSheet.ColorsExcelStandar_Data_Totals, ControlFormatSheet.ColorsExcelStandar_Font_Data_Totals, x.Item1, x.Item2, Columns)); }
                    // Runs even when ListOfArraysRows was null or empty; the ranges coloured just
                    // above are the data ranges from GeneratePartTitles, without header or total
                    // rows.
                    CalculateAndSetImportsRows(WSpParam);
                    WSpParam.ControlFormatSheet.GetResultBatchProcesingSheet();
                }, cwm.CancelTokenGlobal.Token);
            }
            catch (OperationCanceledException)
            { Console.WriteLine("Se cancelo generación de títulos en reporte de compras detallado"); }
            #endregion

            //Damos los anchos predeterminados a todas las columnas y reajustamos los que se requieran
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // On the UI thread the sheet is activated and its window split after row 9 and
                // frozen, so the first nine rows stay visible while scrolling.
                WorksheetProperties WSpItem = WSpParam;
                if (WSpItem.WorksheetAsVariable != null)
                {
                    ((Excel._Worksheet)WSpItem.WorksheetAsVariable).Activate();
                    ((Excel._Worksheet)WSpItem.WorksheetAsVariable).Application.ActiveWindow.SplitRow = 9;
                    ((Excel._Worksheet)WSpItem.WorksheetAsVariable).Application.ActiveWindow.FreezePanes = true;

                    // Restored only when the sheet variable is set; otherwise the progress display
                    // keeps whatever writing left.
                    cwm.DescriptionLabelProgress = previewLabel;
                    cwm.IsIndeterminate = previewIndeterminate;
                }
            });

            // Task.FromResult completes at once, so this yields the WSpParam passed in, now
            // filled.
            var list_result = await Task.FromResult(WSpParam);
            return list_result;
        }
    }
}
