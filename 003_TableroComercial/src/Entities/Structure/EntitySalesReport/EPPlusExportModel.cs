using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Entities.Domain;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;

namespace Tablero_Comercial.Entities.Structure.EntitySalesReport
{
    /// <summary>
    /// Workbook of the sales report written with EPPlus over the chosen file: the summarized and
    /// the detailed forms in one call each, the table form one sheet request at a time. Every
    /// sheet has the same layout: the heading in the first rows, the totals row (when a column
    /// needs one) and the header under it, then the rows. Like the Excel writers of the report,
    /// Dispose saves what was written, also after an error or a cancellation.
    /// </summary>
    internal class EPPlusExportModel : IDisposable
    {
        #region Constants
        /// <summary>
        /// Rows of the heading, the time it was written on the one before last; the totals row or
        /// the header comes right after.
        /// </summary>
        private const int RowsOfTitles = 8;

        /// <summary>
        /// Rows loaded at a time, between two progress reports.
        /// </summary>
        private const int RowsByBlock = 10000;
        #endregion

        #region Attributes
        private readonly ExcelPackage package;
        #endregion

        #region Constructor
        public EPPlusExportModel(string filename)
        {
            package = new ExcelPackage(new FileInfo(filename));

            // Named styles of the header and data rows, which the sheet actions also set by name.
            var headers = package.Workbook.Styles.CreateNamedStyle("composeHeadersStyleName").Style;
            headers.Font.Bold = true;
            headers.Font.Color.SetColor(ExcelColors.White);
            headers.Fill.PatternType = ExcelFillStyle.Solid;
            headers.Fill.BackgroundColor.SetColor(ExcelColors.Header);
            package.Workbook.Styles.CreateNamedStyle("dataStyleName").Style.Font.Size = 8;
        }
        #endregion

        #region Forms
        /// <summary>
        /// One sheet with a row per product, customer or agent (as the settings say) and the total
        /// of the amounts.
        /// </summary>
        public void GenerateFromListProgresiveSegmentSalesResum(List<ProgresiveSegmentSalesResum> listProgresiveSegmentSalesResum, ExportSettingsForSalesReport settings, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var entity = EntityName(settings);
            var columns = new[]
            {
                new SheetColumn("Código"), new SheetColumn(entity), new SheetColumn("UM"),
                new SheetColumn("Unidades", true, EnumerableAlterMovements.FormatUnits), new SheetColumn("Neto", true, EnumerableAlterMovements.FormatCurrency),
                new SheetColumn("Descuento", true, EnumerableAlterMovements.FormatCurrency), new SheetColumn("Impuesto", true, EnumerableAlterMovements.FormatCurrency),
                new SheetColumn("Total", true, EnumerableAlterMovements.FormatCurrency)
            };

            WriteSheets($"Resumido por {entity.ToLower()}", times => new[] { $"Reporte de ventas resumido por {entity.ToLower()}" }, columns,
                listProgresiveSegmentSalesResum.Select(x => new object[] { x.Code, x.Name, x.Unit, x.Units, x.Net, x.Discount, x.Tax, x.Total }),
                null, progress, cancellationToken);
        }

        /// <summary>
        /// One block per group (product, customer or agent, as the settings say): its title row,
        /// its movements with the checked extra document and movement columns, and its total; the
        /// general total goes above the header. A group that does not fit in the rows left on a
        /// sheet starts a new one.
        /// </summary>
        public void GenerateFromProgresiveSalesContextWithMovements(List<HeaderEnumerable<MovementDetail>> listOfProgresiveSegmentSales, ExportSettingsForSalesReport settings,
            List<SelectItem> listOfDocumentPlusChecked, List<SelectItem> listOfMovementPlusChecked, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var documentPlus = listOfDocumentPlusChecked ?? new List<SelectItem>();
            var movementPlus = listOfMovementPlusChecked ?? new List<SelectItem>();
            var columns = new[] { new SheetColumn("Serie"), new SheetColumn("Folio"), new SheetColumn("Fecha", false, EnumerableAlterMovements.FormatDate) }
                .Concat(documentPlus.Select(x => new SheetColumn(x.Name)))
                .Concat(new[] { new SheetColumn("Código agente"), new SheetColumn("Agente"), new SheetColumn("Código cliente"), new SheetColumn("Cliente"), new SheetColumn("Código producto"), new SheetColumn("Producto") })
                .Concat(movementPlus.Select(x => new SheetColumn(x.Name)))
                .Concat(EnumerableAlterMovements.ColumnsOfAmounts)
                .ToList();
            var entity = EntityName(settings);
            var titles = new[] { $"Reporte de ventas detallado por {entity.ToLower()}" };
            Func<MovementDetail, (string Code, string Name)> header = settings.IsCustomer ? x => (x.CodeCustumerProvider, x.NameCustumerProvider)
                : settings.IsAgent ? x => (x.CodeAgent, x.NameAgent)
                : x => (x.ProductCode, x.ProductName);

            int times = 1, groups = 0;
            var worksheet = AddSheet($"Detallado por {entity.ToLower()}", titles, columns, out int firstData);
            int row = firstData;
            foreach (var group in listOfProgresiveSegmentSales)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var rows = group.Elements.Select(x => new object[] { x.Serie, x.Folio, x.Date }
                    .Concat(documentPlus.Select(plus => DocumentPlus(plus.Id, x)))
                    .Concat(new object[] { x.CodeAgent, x.NameAgent, x.CodeCustumerProvider, x.NameCustumerProvider, x.ProductCode, x.ProductName })
                    .Concat(movementPlus.Select(plus => MovementPlus(plus.Id, x)))
                    .Concat(EnumerableAlterMovements.AmountsOf(x))
                    .ToArray()).ToList();

                // Title, rows, total and a blank row.
                if (row + rows.Count + 3 > RuntimeEnvironment.ROWS_IN_WS_XLSX && row > firstData)
                {
                    CloseSheet(worksheet, columns, firstData, row - 1, "Total general");
                    worksheet = AddSheet($"Detallado por {entity.ToLower()} {++times}", titles, columns, out firstData);
                    row = firstData;
                }

                var (code, name) = header(group.Header);
                worksheet.Cells[row, 1].Value = code;
                worksheet.Cells[row, 2].Value = name;
                worksheet.Cells[row, 1, row, 2].Style.Font.Bold = true;
                if (rows.Count > 0) worksheet.Cells[row + 1, 1].LoadFromArrays(rows);
                WriteTotals(worksheet, row + rows.Count + 1, columns, row + 1, row + rows.Count, $"Total {code}");
                row += rows.Count + 3;
                progress?.Report(++groups / (double)listOfProgresiveSegmentSales.Count);
            }
            CloseSheet(worksheet, columns, firstData, Math.Max(firstData, row - 1), "Total general");
        }

        /// <summary>
        /// Adds the sheet of the request: the heading describes its filter and the date its rows
        /// give for the sheet; the request's actions run once heading and header are written.
        /// Rows that do not fit go to sheets named after it with their number.
        /// </summary>
        public EPPlusExportModel AddPackagedWorkSheetFromQueueSheetQuery(FluentSheetRequest request)
        {
            var filter = request.FilterReport;
            var model = request.ProgresiveSalesContexts;
            WriteSheets(request.WorkSheetName, times => new[]
                {
                    "Reporte de ventas",
                    $"Del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}",
                    $"Fecha: {model.DateIterator(filter.InitialDate, filter.FinalDate, times):dd/MM/yyyy}",
                    $"Productos: del {filter.InitialCode} al {filter.FinalCode}",
                    filter.IsFilterRangeByCustomer ? $"Clientes: del {filter.InitialCodeCustumerProvider} al {filter.FinalCodeCustumerProvider}" : string.Empty,
                    filter.IsFilterRangeByAgent ? $"Agentes: del {filter.InitialCodeAgent} al {filter.FinalCodeAgent}" : string.Empty
                },
                model.Columns, model, request.BeforeData, request.Progress, CancellationToken.None);
            return this;
        }
        #endregion

        #region Sheets
        /// <summary>
        /// Writes the rows on as many sheets as they need, each with its heading, header, totals
        /// and number formats.
        /// </summary>
        private void WriteSheets(string name, Func<int, IEnumerable<string>> titlesOfSheet, IReadOnlyList<SheetColumn> columns, IEnumerable<object[]> rows,
            Action<ExcelWorksheet> beforeData, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var allRows = rows.ToList();
            int times = 0, written = 0;
            var segments = allRows.SplitInSegments(RuntimeEnvironment.ROWS_IN_WS_XLSX - RowsOfTitles - 2).Select(x => x.ToList()).DefaultIfEmpty(new List<object[]>());
            foreach (var segment in segments)
            {
                times++;
                var worksheet = AddSheet(times == 1 ? name : $"{name} {times}", titlesOfSheet(times), columns, out int firstData);
                beforeData?.Invoke(worksheet);

                for (int start = 0; start < segment.Count; start += RowsByBlock)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var block = segment.GetRange(start, Math.Min(RowsByBlock, segment.Count - start));
                    worksheet.Cells[firstData + start, 1].LoadFromArrays(block);
                    written += block.Count;
                    progress?.Report(written / (double)allRows.Count);
                }
                CloseSheet(worksheet, columns, firstData, firstData + Math.Max(segment.Count, 1) - 1, "Total");
            }
        }

        /// <summary>
        /// New sheet with its heading and the header of the columns, each column as wide as its
        /// title; firstData is the row under the header.
        /// </summary>
        private ExcelWorksheet AddSheet(string name, IEnumerable<string> titles, IReadOnlyList<SheetColumn> columns, out int firstData)
        {
            var worksheet = package.Workbook.Worksheets.Add(name);
            int row = 1;
            foreach (var title in titles)
            {
                worksheet.Cells[row++, 1].Value = title;
            }
            worksheet.Cells[1, 1].Style.Font.Bold = true;
            worksheet.Cells[1, 1].Style.Font.Size = 14;
            worksheet.Cells[RowsOfTitles - 1, 1].Value = $"Generado el {DateTime.Now:dd/MM/yyyy HH:mm}";

            int rowHeader = RowsOfTitles + (columns.Any(x => x.RequireTotal) ? 2 : 1);
            for (int i = 0; i < columns.Count; i++)
            {
                worksheet.Cells[rowHeader, i + 1].Value = columns[i].Title;
                worksheet.Column(i + 1).Width = Math.Max(10, columns[i].Title.Length + 2);
            }
            worksheet.Cells[rowHeader, 1, rowHeader, columns.Count].StyleName = "composeHeadersStyleName";
            worksheet.View.FreezePanes(rowHeader + 1, 1);

            firstData = rowHeader + 1;
            return worksheet;
        }

        /// <summary>
        /// Totals of the whole sheet above its header, and the number formats of its columns.
        /// </summary>
        private static void CloseSheet(ExcelWorksheet worksheet, IReadOnlyList<SheetColumn> columns, int firstData, int lastData, string label)
        {
            if (columns.Any(x => x.RequireTotal)) WriteTotals(worksheet, firstData - 2, columns, firstData, lastData, label);

            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i].Format != null) worksheet.Cells[firstData, i + 1, lastData, i + 1].Style.Numberformat.Format = columns[i].Format;
            }
        }

        /// <summary>
        /// Bold row with the label in the column before the first total and a SUBTOTAL of rows
        /// firstData to lastData under each column that needs one; SUBTOTAL leaves out the totals
        /// of the groups inside the span.
        /// </summary>
        private static void WriteTotals(ExcelWorksheet worksheet, int row, IReadOnlyList<SheetColumn> columns, int firstData, int lastData, string label)
        {
            int firstTotal = columns.ToList().FindIndex(x => x.RequireTotal) + 1;
            if (firstTotal > 1) worksheet.Cells[row, firstTotal - 1].Value = label;
            for (int i = 0; i < columns.Count; i++)
            {
                if (!columns[i].RequireTotal) continue;
                worksheet.Cells[row, i + 1].Formula = $"SUBTOTAL(9,{ExcelCellBase.GetAddress(firstData, i + 1, lastData, i + 1)})";
                if (columns[i].Format != null) worksheet.Cells[row, i + 1].Style.Numberformat.Format = columns[i].Format;
            }
            worksheet.Cells[row, 1, row, columns.Count].Style.Font.Bold = true;
        }

        private static string EntityName(ExportSettingsForSalesReport settings) => settings.IsCustomer ? "Cliente" : settings.IsAgent ? "Agente" : "Producto";

        /// <summary>
        /// Extra document columns by the Id of the checked item: 1 reference, 2 observation, 3 to 5
        /// extra texts.
        /// </summary>
        private static object DocumentPlus(int id, MovementDetail movement) => new[] { movement.ReferenceDoc, movement.ObservationsDoc, movement.ExtraTextDoc1, movement.ExtraTextDoc2, movement.ExtraTextDoc3 }.ElementAtOrDefault(id - 1) ?? "";

        /// <summary>
        /// Extra movement columns: 1 warehouse, 2 reference, 3 observation, 4 to 6 extra texts.
        /// </summary>
        private static object MovementPlus(int id, MovementDetail movement) => new[] { movement.WarehouseMov, movement.ReferenceMov, movement.ObservationsMov, movement.ExtraTextMov1, movement.ExtraTextMov2, movement.ExtraTextMov3 }.ElementAtOrDefault(id - 1) ?? "";
        #endregion

        public void Dispose()
        {
            package.Save();
            package.Dispose();
        }
    }
}
