/*
 * Builds the worksheets of an inventory report in Excel through Office interop and decides which
 * optional column groups the report needs. CreateHeadersAsync writes the title block and a
 * 21-column header row, and records key column positions in the WorksheetProperties item and in
 * the columnInvIniUnit and columnInvIniImport fields. ProcessExportAsync scans the grouped
 * inventory to pick an enrichment and classification path. InsertDataAsync,
 * RemoveUnusedColumnsAsync and ApplyFormulasAndGlobalStylesAsync then work from those recorded
 * positions and row counters. RemoveUnusedColumnsAsync rewrites the column indices, so formatting
 * that reads ColumnExchangeRate and Columns matches the sheet's current layout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Color = System.Drawing.Color;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using Range = Microsoft.Office.Interop.Excel.Range;
using XlLineStyle = Microsoft.Office.Interop.Excel.XlLineStyle;
using Exception = System.Exception;
using Thickness = System.Windows.Thickness;
using RangeEntity = System.Collections.Concurrent.BlockingCollection<(int, int)>;

namespace Tablero_Comercial.UI.Inventory.InventoryReport;

internal partial class InventoryReportViewModel : ProductViewModelBase
{
    #region Init
    private async Task<WorksheetProperties> CreateHeadersAsync(WorksheetProperties WSpParam, Worksheet wsAdd)
    {
        // Saved here and put back once the headers are written, so the caller's progress display
        // returns to its previous state.
        var (currentLabelPorgress, isIndeterminate) = (DescriptionLabelProgress, IsIndeterminate);
        IsIndeterminate = true;

        DescriptionLabelProgress = "Generando hoja con encabezados...";

        var (ProductIni, ProductFin, StoreIni, StoreFin) = ("", "", "", "");

        WSpParam.Worksheet = wsAdd;
        WSpParam.RowInitialValues = RowInitialValues;
        // RowIteration starts at the first data row and is treated later as the next free row, so
        // RowIteration - 1 is the last data row.
        WSpParam.RowIteration = RowInitialValues;

        await Task.Run(() =>
        {
            (ProductIni, ProductFin) = (string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectInitial.Code) ? "(Ninguno)" : SearchAproxProductContext.SearchSelectInitial.Code, string.IsNullOrEmpty(SearchAproxProductContext.SearchSelectFinal.Code) ? "" : $"Al: {SearchAproxProductContext.SearchSelectFinal.Code}");
            (StoreIni, StoreFin) = (string.IsNullOrEmpty(SearchAproxStoreContext.SearchSelectInitial.Code) ? "(Ninguno)" : SearchAproxStoreContext.SearchSelectInitial.Code, string.IsNullOrEmpty(SearchAproxStoreContext.SearchSelectFinal.Code) ? "" : $"Al: {SearchAproxStoreContext.SearchSelectFinal.Code}");

            // ExportTitle is chosen from the checked product-state option and stays empty when
            // none is checked.
            var HeaderExportDefinition = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderExportWorksheet()
            {
                Workbook = wb,
                Worksheet = WSpParam.Worksheet,
                FirstColumn = 1,
                LastColumn = 10,
                SystemName = RuntimeEnvironment.SystemName,
                SystemVersion = RuntimeEnvironment.Version,
                DTGeneration = DateTime.Now,
                Company = Properties.Settings.Default.CompanyName,
                ExportTitle = IsChecked_ProductState_All ? "Reporte de Inventario por Almacén Todos los Productos" :
                                                                IsChecked_ProductState_ActiveProduct ? "Reporte de Inventario por Almacén Productos Activos" :
                                                                IsChecked_ProductState_InactiveProduct ? "Reporte de Inventario por Almacén Productos Inactivos" : "",
                DescriptionLabel1 = $"Del {InitialDate:dd/MM/yyyy} Al {FinalDate:dd/MM/yyyy}",
                DescriptionLabel2 = $"Del Producto: {ProductIni} {ProductFin}   Del Almacén: {StoreIni} {StoreFin}"
            };

            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(HeaderExportDefinition);

            List<object> HeaderDefinitions = new() { "Almacén", "Nombre (Almacén)", "UM", "Inventario Inicial" };

            // Headers start at column 1, so Count right after an Add is the 1-based column of that
            // header: 4 (D), the unit "Inventario Inicial".
            columnInvIniUnit = HeaderDefinitions.Count;

            HeaderDefinitions.Add("Entradas");
            HeaderDefinitions.Add("Salidas");
            HeaderDefinitions.Add("Existencia");
            HeaderDefinitions.Add("Inventario Inicial");

            // Count is 8 here (H), the first column of the amount block.
            columnInvIniImport = HeaderDefinitions.Count;

            HeaderDefinitions.Add("Entradas");
            HeaderDefinitions.Add("Salidas");
            HeaderDefinitions.Add("Inventario Final");
            HeaderDefinitions.Add("Lote");

            // Continuing the count: Lote is 12, Series 14, Pedimentos 15, Tipo de cambio 20, and
            // the full row has 21 columns.
            WSpParam.ColumnLote = HeaderDefinitions.Count;

            HeaderDefinitions.Add("Fecha de caducidad");
            HeaderDefinitions.Add("Series");

            WSpParam.ColumnSeries = HeaderDefinitions.Count;

            HeaderDefinitions.Add("Pedimentos");

            WSpParam.ColumnPetition = HeaderDefinitions.Count;

            HeaderDefinitions.Add("Fecha Pedimento");
            HeaderDefinitions.Add("Numero Aduana");
            HeaderDefinitions.Add("Aduana");
            HeaderDefinitions.Add("Clave SAT");
            HeaderDefinitions.Add("Tipo de cambio");

            WSpParam.ColumnExchangeRate = HeaderDefinitions.Count;

            HeaderDefinitions.Add("Estado de Serie");

            WSpParam.Columns = HeaderDefinitions.Count;

            // The band row sits two rows above the data and the column headers one row above. Each
            // band spans 4 columns, covering D–G for units and H–K for amounts.
            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.SpecialExtraColumnsHeadersBy(wb, WSpParam.Worksheet, (uint)(WSpParam.RowInitialValues - 2),
                new ExportKitAddInMicrosoftOfficeInteropExcel.Models.SpecialHeaderDefinition[]
                {
                    new ExportKitAddInMicrosoftOfficeInteropExcel.Models.SpecialHeaderDefinition()
                    {
                        Value = "En Unidades",
                        LeftColumn = (uint)columnInvIniUnit,
                        ColumnSpan = 4,
                        InteriorCellColor = Color.Red,
                        FontColor = Color.White
                    },
                    new ExportKitAddInMicrosoftOfficeInteropExcel.Models.SpecialHeaderDefinition()
                    {
                        Value = "En Importes (Costo Histórico)",
                        LeftColumn = (uint)columnInvIniImport,
                        ColumnSpan = 4,
                        InteriorCellColor = Color.Red,
                        FontColor = Color.White
                    }
                });

            var HeaderDefinition = new ExportKitAddInMicrosoftOfficeInteropExcel.Models.ParamsHeaderColumnsWorksheet()
            {
                Workbook = wb,
                Worksheet = WSpParam.Worksheet,
                ColumnHeaders = HeaderDefinitions.ToArray(),
                Row = (uint)(WSpParam.RowInitialValues - 1),
                LeftColumn = 1,
                IsWithAutoFilter = false,
                InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                FontColor = RuntimeEnvironment.FontColorHeaders
            };

            ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(HeaderDefinition);
        });

        IsIndeterminate = isIndeterminate;
        DescriptionLabelProgress = currentLabelPorgress;

        // The same WSpParam instance is returned, now filled with the worksheet and column
        // positions.
        return await Task.FromResult(WSpParam);
    }
    #endregion

    #region Consultas Asincronas
    private async Task ProcessExportAsync(Dictionary<string, List<ProductInventory>> GetProductInventory)
    {
        // Each flag only turns on and never back off, because the actions below OR new results
        // into it.
        var (IsEntityVerified, RequireSeries, RequirePedimentos, RequireLotes) = (false, false, false, false);

        Action<bool> action_INV = x => IsEntityVerified |= x;

        Action<(bool, bool, bool)> action_Entities = x =>
        {
            RequireSeries |= x.Item1;

            RequirePedimentos |= x.Item2;

            RequireLotes |= x.Item3;
        };

        foreach (var GroupEntity in GetProductInventory.Values)
        {
            #region Entidades Y Datos
            for (int i = 0; GroupEntity.Count > i; i++)
            {
                // The package-movement check runs until one group sets IsEntityVerified. After
                // that it is skipped for the rest of the scan.
                if (!IsEntityVerified) VerifyEntities(() => GroupEntity.Any(x => x.TypeMovement is (int)StatusMovements.OutputPackage or (int)StatusMovements.EntryPackage), action_INV);

                // This compares item i + 1 with items 0 to i - 2, skipping i - 1 and i. When i is
                // 1, Take(0) is empty and gives false. A match turns on all three flags at once.
                if (i > 0 && i + 1 < GroupEntity.Count && (!RequireSeries || !RequirePedimentos || !RequireLotes)) VerifyEntities(() => GroupEntity.Take(i - 1).Select(x => x.TypeMovement).Any(x => x == GroupEntity[i + 1].TypeMovement), x => action_Entities((x, x, x)));

                // For each item, more than one Series entry turns on RequireSeries. A series with
                // NotWhere 4 and a SerieList longer than 1 turns on RequirePedimentos. NotWhere 4
                // with an empty SerieList turns on RequireLotes.
                VerifyEntities(() => (GroupEntity[i].Series.Count > 1, GroupEntity[i].Series.Any(x => x.NotWhere == 4 && x.SerieList.Count > 1), GroupEntity[i].Series.Any(x => x.NotWhere == 4 && x.SerieList.Count == 0)), action_Entities);
            }
            #endregion
        }

        // Only RequireSeries and RequirePedimentos choose the path; RequireLotes does not affect
        // it.
        if (RequireSeries)
        {
            if (RequirePedimentos)
            {
                // Only this path sets the worksheet flag to true, and it also runs the extra
                // inventory and classification pass before AugmentInfo.
                WsExportItem[ProductPrintItem.ExcelWsItem] = true;

                Stopwatch stopwatch = new();

                stopwatch.Start();
                await ProcessWithInventoryAndAugmentInfo(GetProductInventory);
                stopwatch.Stop();

                Console.WriteLine($"Duracion Caso 5: {stopwatch.ElapsedMilliseconds.ToString("N0")}");
            }
            else
            {
                WsExportItem[ProductPrintItem.ExcelWsItem] = false;
                RequireSeries = false;

                // A single new empty instance is assigned to both TmpListLote and TmpListSerie of
                // each entity.
                Parallel.ForEach(GetProductInventory, GroupProductInventory => 
                {
                    foreach (var Entity in GroupProductInventory.Value)
                    {
                        Entity.TmpListLote = Entity.TmpListSerie = new();
                    }
                });

                await AugmentInfo();
            }
        } 
        else
        {
            WsExportItem[ProductPrintItem.ExcelWsItem] = false;
            RequireSeries = false;

            Parallel.ForEach(GetProductInventory, GroupProductInventory =>
            {
                foreach (var Entity in GroupProductInventory.Value)
                {
                    Entity.TmpListLote = Entity.TmpListSerie = new();
                }
            });

            // Passing false forwards isClassification = false to
            // ProcessInventoryAndClassification.
            await AugmentInfo(false);
        }

        #region Funciones para facilitar consultas al Court Entity
        // Evaluates the query first and then hands its result to the action that merges it into
        // the flags.
        void VerifyEntities<T>(Func<T> fnc, Action<T> action) =>
            action(fnc());

        async Task ProcessWithInventoryAndAugmentInfo(Dictionary<string, List<ProductInventory>> GetProductInventory)
        {
            await Task.Run(async () =>
            { 
                // Classification over the original groups has to finish before AugmentInfo starts,
                // since both calls are awaited one after the other.
                await ProcessInventoryAndClassification(GetProductInventory, true);
                await AugmentInfo();
            });
        }
        #endregion
    }

    private async Task AugmentInfo(bool isClassification = true)
    {
        await Task.Run(async () =>
        {
            DescriptionLabelProgress = "Proceso 3.1 / 6 Orden Adecuado en Series y Lotes";

            // The parallel pass over ListProductInventory is awaited in full before regrouping, so
            // grouping sees every item after ProcessItemRecursion has run.
            await Task.Run(() => Parallel.ForEach(ListProductInventory, item => ProcessItemRecursion(item)));

            // Items are regrouped by ProductCode, so each dictionary entry holds every item of one
            // product.
            await ProcessInventoryAndClassification(ListProductInventory.GroupBy(x => x.ProductCode).ToDictionary(x => x.Key, x => x.ToList()), isClassification);
        });
    }
    #endregion

    #region Procesos de Hoja
    async Task ApplyFormulasAndGlobalStylesAsync(List<WorksheetProperties> WSpList)
    {
        await Task.Run(() =>
        {
            DescriptionLabelProgress = "Proceso 5 / 6 Aplicando Fórmulas y Estilos Globales";

            foreach (var WSpItem in WSpList)
            {
                // RemoveUnusedColumnsAsync sets ColumnExchangeRate to -1 or less when it deletes
                // the customs columns, and this check then skips the format.
                if (WSpItem.ColumnExchangeRate > 0)
                {
                    string columnExchangeRate = GetExcelColumnName(WSpItem.ColumnExchangeRate);
                    WSpItem.Worksheet.Range[$"{columnExchangeRate}{WSpItem.RowInitialValues}:{columnExchangeRate}{WSpItem.RowIteration - 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                }

                // With columnInvIniUnit = 4, the "Total" label goes in column C, one blank row
                // below the last data row.
                string columnTotalLabel = GetExcelColumnName(columnInvIniUnit - 1);
                WSpItem.Worksheet.Range[$"{columnTotalLabel}{WSpItem.RowIteration + 1}"].Value = "Total";

                string columnFirst = GetExcelColumnName(1);
                string columnUnitIni = GetExcelColumnName(columnInvIniUnit);
                string columnImportEnd = GetExcelColumnName(columnInvIniImport + 3);

                // One formula is written across D–K, so Excel shifts the relative sum column per
                // cell while $A stays fixed. Each total sums its own column over the data rows,
                // filtered by the criterion on column A. FormulaLocal is needed because SUMAR.SI
                // is a localized function name.
                WSpItem.Worksheet.Range[$"{columnUnitIni}{WSpItem.RowIteration + 1}:{columnImportEnd}{WSpItem.RowIteration + 1}"].FormulaLocal =
                    $"=SUMAR.SI(${columnFirst}{WSpItem.RowInitialValues}:${columnFirst}{WSpItem.RowIteration - 1},\">\"\"\",{columnUnitIni}{WSpItem.RowInitialValues}:{columnUnitIni}{WSpItem.RowIteration - 1})";

                Range totalRange = WSpItem.Worksheet.Range[$"{columnTotalLabel}{WSpItem.RowIteration + 1}:{columnImportEnd}{WSpItem.RowIteration + 1}"];
                totalRange.Font.Bold = true;
                totalRange.Borders.LineStyle = XlLineStyle.xlContinuous;

                // Units cover D–G (4 + 3 = 7) and amounts cover H–K, through the total row. These
                // columns sit left of Lote (12), so column deletions never move them.
                string columnUnitEnd = GetExcelColumnName(columnInvIniUnit + 3);
                WSpItem.Worksheet.Range[$"{columnUnitIni}{WSpItem.RowInitialValues}:{columnUnitEnd}{WSpItem.RowIteration + 1}"].NumberFormat = "#,##0.00_);[Red](#,##0.00)";

                string columnImportIni = GetExcelColumnName(columnInvIniImport);
                WSpItem.Worksheet.Range[$"{columnImportIni}{WSpItem.RowInitialValues}:{columnImportEnd}{WSpItem.RowIteration + 1}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";

                string columnLast = GetExcelColumnName(WSpItem.Columns);
                WSpItem.Worksheet.Range[$"A{WSpItem.RowInitialValues}:{columnLast}{WSpItem.RowIteration - 1}"].Borders.LineStyle = XlLineStyle.xlContinuous;

                // Any interop error in autofit, activation or freezing is swallowed, and the loop
                // moves on to the next sheet.
                try
                {
                    WSpItem.Worksheet.Columns.AutoFit();
                    WSpItem.Worksheet.Activate();
                    // Panes are frozen below row 7 no matter what RowInitialValues is.
                    app.ActiveWindow.SplitRow = 7;
                    app.ActiveWindow.FreezePanes = true;
                }
                catch (Exception)
                {
                }
            }
        });
    }

    async Task InsertDataAsync(List<WorksheetProperties> WSpList)
    {
        await Task.Run(() =>
        {
            DescriptionLabelProgress = "Proceso 4 / 6 Insertando Datos";

            Stopwatch stopwatch = new();
            stopwatch.Start();

            foreach (var WSpItem in WSpList)
            {
                // Rows longer than Columns are cut off, and shorter rows leave null cells, which
                // Excel writes as empty.
                object[,] data = new object[WSpItem.ListOfArraysRows.Count, WSpItem.Columns];

                for (int row = 0; row < data.GetLength(0); row++)
                {
                    for (int column = 0; column < WSpItem.ListOfArraysRows[row].Length && column < WSpItem.Columns; column++)
                    {
                        data[row, column] = WSpItem.ListOfArraysRows[row][column];
                    }
                }

                string columnLast = GetExcelColumnName(WSpItem.Columns);
                // The whole block is written with a single Range.Value assignment, one interop
                // call per sheet rather than one per cell.
                WSpItem.Worksheet.Range[$"A{WSpItem.RowInitialValues}:{columnLast}{WSpItem.RowInitialValues + data.GetLength(0) - 1}"].Value = data;
            }

            stopwatch.Stop();
            Console.WriteLine($"Duración Transformar Matrix e Insertar:{stopwatch.ElapsedMilliseconds.ToString("N0")}");
        });
    }

    /// <summary>
    /// Deletes run from the rightmost group leftward, so the indices still needed have not moved
    /// yet. With all three flags false: 21 − 1 − 6 − 1 − 2 leaves 11 columns, A–K. Each delete
    /// covers the header row down to the total row.
    /// </summary>
    async Task RemoveUnusedColumnsAsync(List<WorksheetProperties> WSpList)
    {
        await Task.Run(() =>
        {
            foreach (var WSpItem in WSpList)
            {
                if (!WSpItem.RequireSeries)
                {
                    // ColumnExchangeRate + 1 is "Estado de Serie", the last column.
                    string columnSerieState = GetExcelColumnName(WSpItem.ColumnExchangeRate + 1);
                    WSpItem.Worksheet.Range[$"{columnSerieState}{WSpItem.RowInitialValues - 1}:{columnSerieState}{WSpItem.RowIteration + 1}"].Delete();
                    WSpItem.Columns -= 1;
                }

                if (!WSpItem.RequirePedimentos)
                {
                    string columnPetitionIni = GetExcelColumnName(WSpItem.ColumnPetition);
                    string columnPetitionEnd = GetExcelColumnName(WSpItem.ColumnPetition + 5);
                    WSpItem.Worksheet.Range[$"{columnPetitionIni}{WSpItem.RowInitialValues - 1}:{columnPetitionEnd}{WSpItem.RowIteration + 1}"].Delete();
                    // Columns 15–20, Pedimentos through Tipo de cambio, are removed. The -1
                    // disables the exchange-rate format later.
                    WSpItem.ColumnExchangeRate = -1;
                    WSpItem.Columns -= 6;
                }

                if (!WSpItem.RequireSeries)
                {
                    string columnSeries = GetExcelColumnName(WSpItem.ColumnSeries);
                    WSpItem.Worksheet.Range[$"{columnSeries}{WSpItem.RowInitialValues - 1}:{columnSeries}{WSpItem.RowIteration + 1}"].Delete();
                    // The index updates after each delete assume the cells to its right shift left
                    // by the width removed.
                    WSpItem.ColumnExchangeRate -= 1;
                    WSpItem.ColumnPetition -= 1;
                    WSpItem.ColumnSeries = -1;
                    WSpItem.Columns -= 1;
                }

                if (!WSpItem.RequireLotes)
                {
                    // This removes Lote and Fecha de caducidad (12–13), and every index to the
                    // right shifts down by 2.
                    string columnLoteIni = GetExcelColumnName(WSpItem.ColumnLote);
                    string columnLoteEnd = GetExcelColumnName(WSpItem.ColumnLote + 1);
                    WSpItem.Worksheet.Range[$"{columnLoteIni}{WSpItem.RowInitialValues - 1}:{columnLoteEnd}{WSpItem.RowIteration + 1}"].Delete();
                    WSpItem.ColumnExchangeRate -= 2;
                    WSpItem.ColumnPetition -= 2;
                    WSpItem.ColumnSeries -= 2;
                    WSpItem.ColumnLote = -1;
                    WSpItem.Columns -= 2;
                }
            }
        });
    }
    #endregion

    #region Function Extensor
    /// <summary>
    /// Starts CreateHeadersAsync on a thread-pool thread. Task.Run unwraps the inner task, so the
    /// awaited value is the filled WorksheetProperties.
    /// </summary>
    async Task<WorksheetProperties> wsConfigHeaderAsync(WorksheetProperties WSpParam, Worksheet wsAdd) =>
        await Task.Run(() => CreateHeadersAsync(WSpParam, wsAdd));
    #endregion
}
