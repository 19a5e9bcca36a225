/*
 * Builds a summarized sales report in Excel, grouped by product, agent or customer according to
 * the report settings. SalesReportToExcelAsyn opens an Excel instance, fetches the filtered
 * movements ordered by time stamp, and passes them to CreateActionSheetsReport together with a
 * per-case bundle from GetInfoCaseSalesSummarized. That bundle holds the grouping key, the title
 * writer, the column list, the function that turns one group into a row, and builders for
 * total-row formulas and total-row ranges. The three GetHeaderValues methods accumulate a group
 * through AcumulateValuesSales and emit one value per column, so their order and count must match
 * the column list built for the same case.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    /// <summary>
    /// Lógica para crear los reportes de ventas
    /// </summary>
    internal partial class SalesReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// Crea un reporte de ventas
        /// </summary>
        private async Task<bool> SalesReportToExcelAsyn()
        {
            //Elementos de excel
            using (var comExcelApp = ComWrapper<Microsoft.Office.Interop.Excel.Application>.Create(new Microsoft.Office.Interop.Excel.Application()))
            {
                //Iniciar el trabajo en excel
                if (!InitializingExcel(comExcelApp.Instance, out var wb))
                {
                    // When Excel cannot be initialized, the method stops before the case setup or
                    // the data query runs, and the using block still disposes the COM wrapper.
                    return false;
                }

                // The case setup runs inside the using block, so the exception thrown for an
                // unsupported grouping still disposes the Excel wrapper. The second element of the
                // result, the header-code selector, is discarded here.
                var (funcGroupKeyBuilder, _, funcTitles, widthColumns, funcHedearValues, totalsFuncBuilder, rangesTotalSumBuilder, styles) = GetInfoCaseSalesSummarized(this._settingsConfigReport.TypeGroupDocument);

                // Movements come from the general services filtered by _filterReport and ordered
                // by TimeStamp. The title callback is wrapped so that the column captions from
                // widthColumns are always passed as the title list.
                return await CreateActionSheetsReport(comExcelApp.Instance, 
                    (await this._generalServices.obtenerMovementPageFilterAsync(filterReport: _filterReport)).OrderBy(x => x.TimeStamp),
                    (typeGroupDocument: this._settingsConfigReport.TypeGroupDocument,
                    //func para construir key del grupo
                    funcGroupKeyBuilder: funcGroupKeyBuilder,
                    //Func para escribir los títulos del documento
                    funcTitlesParams: (wb, ws, filter) => funcTitles(wb, ws, filter, widthColumns.Select(x => x.CellTitleData).ToList()),
                    //Aplicar el tamaño de las columnas
                    infoActionsColumns: widthColumns,
                    //Valores a la agrupacion
                    funcHedearValues: funcHedearValues,
                    //Builder para los rangos de totales
                    totalsFuncBuilder: totalsFuncBuilder,
                    rangesTotalSumBuilder: rangesTotalSumBuilder,
                    styles: styles)
                );
            }
        }

        //Estructura de cada caso
            InfoCaseSalesSummarized GetInfoCaseSalesSummarized(TypeGroupDocument typeGroupDocument)
            {
                // Each of these delegates is assigned in every switch branch. The two totals
                // builders below start as null and are replaced only when some column has
                // RequireTotal set.
                Func<MovementDetail, object> funcGroupKeyBuilder;
                Func<HeaderValue<MovementDetail, IEnumerable<object>>, object> funcHeaderCode;
                Func<Workbook, Worksheet, FilterReport, List<object>, (int, int)> funcTitles;
                Func<IGrouping<object, MovementDetail>, HeaderValue<MovementDetail, IEnumerable<object>>> funcHedearValues;
                Func<(int startData, int endData), List<object>> totalsFuncBuilder = null;
                Func<int, IEnumerable<string>> rangesTotalSumBuilder = null;

                //Ancho de las columnas del documento
                var widthColumns = new List<ColumnInfoExportExcel>() {
                    new()
                    {
                        // The first column has an empty caption, and each row builder writes an
                        // empty string as its first value to fill it.
                        CellTitleData = "" 
                    },
                    new()
                    {
                        CellTitleData = "Código"
                    },
                };
                // Each case adds its own middle columns between Código and the five shared amount
                // columns, so the total column count differs per case: 11 for product and 8 for
                // agent or customer.
                switch (typeGroupDocument)
                {
                    // Por productos
                    case TypeGroupDocument.ByProduct:
                        // The key is a value tuple compared field by field, so the same product
                        // sold at two different prices produces two separate rows.
                        funcGroupKeyBuilder = (movement) => (movement.IdProducto, movement.Price);
                        funcHedearValues = GetHeaderValuesByProduct;
                        // This selector reads the code from the group header. It is part of the
                        // returned bundle, but the report method above discards it.
                        funcHeaderCode = (param) => param.Header.ProductCode;
                        funcTitles = (wb, ws, filter, titles) =>
                        {
                            // An empty start code is shown as "(Ninguno)" and an empty end code is
                            // omitted. For example, InitialCode "A01" with no FinalCode yields
                            // "Del producto: A01 " with a trailing space.
                            var ifirst = !string.IsNullOrEmpty(filter.InitialCode) ? filter.InitialCode : "(Ninguno)";
                            var isecond = !string.IsNullOrEmpty(filter.FinalCode) ? $"Al: {filter.FinalCode}" : "";
                            
                            return UtilitiesForExcel.TitlesStandardTryVBAOrRegular(wb, ws, titles,
                                  "Reporte de ventas resumido por producto",
                                  $"Del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}",
                                  $"Del producto: {ifirst} {isecond}", 
                                  true
                            );
                        };
                        // Unidades is the only case-specific column that requires a total, which
                        // puts the first total column at index 4 for this case.
                        widthColumns.AddRange(EnumerableExtensions.IteratorParams<ColumnInfoExportExcel>([ 
                            new ColumnInfoExportExcel()
                            {
                                CellTitleData = "Producto"
                            },
                            new ColumnInfoExportExcel()
                            {
                                CellTitleData = "Unidades",
                                RequireTotal = true,
                                ActionsOnColumn = [ UtilitiesForExcel.RangeNumberFormatUnits ]
                            },
                            new ColumnInfoExportExcel()
                            {
                                CellTitleData = "UM"
                            },
                            new ColumnInfoExportExcel()
                            {
                                CellTitleData = "Precio",
                                ActionsOnColumn = [ UtilitiesForExcel.RangeNumberFormatCurrency ]
                            },
                        ]));
                        break;

                    // Por agente
                    case TypeGroupDocument.ByAgent:
                        // All movements of one agent collapse into a single row, whatever the
                        // product or price.
                        funcGroupKeyBuilder = (movement) => movement.IdAgent;
                        funcHedearValues = GetHeaderValuesByAgent;
                        funcHeaderCode = (param) => param.Header.CodeAgent;
                        funcTitles = (wb, ws, filter, titles) =>
                        {
                            var ifirst = !string.IsNullOrEmpty(filter.InitialCode) ? filter.InitialCode : "(Ninguno)";
                            var isecond = !string.IsNullOrEmpty(filter.FinalCode) ? $"Al: {filter.FinalCode}" : "";
                            // The agent range follows the same rule as the product range, and both
                            // ranges are printed on the same subtitle line.
                            var iirst = !string.IsNullOrEmpty(filter.InitialCodeAgent) ? filter.InitialCodeAgent : "(Ninguno)";
                            var iisecond = !string.IsNullOrEmpty(filter.FinalCodeAgent) ? $"Al: {filter.FinalCodeAgent}" : "";

                            return UtilitiesForExcel.TitlesStandardTryVBAOrRegular(wb, ws, titles,
                                  "Reporte de ventas resumido por agente",
                                  $"Del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}",
                                  $"Del producto: {ifirst} {isecond}   Del agente: {iirst} {iisecond}",
                                  true
                            );
                        };
                        // One column here plus the three common ones leave the first total column
                        // (Neto) at index 4.
                        widthColumns.Add(
                            new ColumnInfoExportExcel()
                            {
                                CellTitleData = "Agente"
                            }
                        );
                        break;

                    // Por cliente
                    case TypeGroupDocument.ByCustumer:
                        // Grouping uses IdCustumerProvider, so each customer gives one row.
                        funcGroupKeyBuilder = (movement) => movement.IdCustumerProvider;
                        funcHedearValues = GetHeaderValuesByCustumer;
                        funcHeaderCode = (param) => param.Header.CodeCustumerProvider;
                        funcTitles = (wb, ws, filter, titles) =>
                        {
                            var ifirst = !string.IsNullOrEmpty(filter.InitialCode) ? filter.InitialCode : "(Ninguno)";
                            var isecond = !string.IsNullOrEmpty(filter.FinalCode) ? $"Al: {filter.FinalCode}" : "";
                            var iirst = !string.IsNullOrEmpty(filter.InitialCodeCustumerProvider) ? filter.InitialCodeCustumerProvider : "(Ninguno)";
                            var iisecond = !string.IsNullOrEmpty(filter.FinalCodeCustumerProvider) ? $"Al: {filter.FinalCodeCustumerProvider}" : "";

                            return UtilitiesForExcel.TitlesStandardTryVBAOrRegular(wb, ws, titles,
                                  "Reporte de ventas resumido por cliente",
                                  $"Del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}",
                                  $"Del producto: {ifirst} {isecond}   Del cliente: {iirst} {iisecond}",
                                  true
                            );
                        };
                        widthColumns.Add(
                            new ColumnInfoExportExcel()
                            {
                                CellTitleData = "Cliente"
                            }
                        );
                        break;
                    default:
                        // Any other grouping value fails before any sheet is built.
                        throw new ArgumentOutOfRangeException(nameof(typeGroupDocument), $"{typeGroupDocument}", "Valor no admitido en la forma de reporte");
                }                        

                // These five amount columns are added in every case and all require totals, so the
                // check below is true for every accepted grouping.
                widthColumns.AddRange(EnumerableExtensions.IteratorParams<ColumnInfoExportExcel>([ 
                    new ColumnInfoExportExcel()
                    {
                        CellTitleData = "Neto",
                        RequireTotal = true,
                        ActionsOnColumn = [ UtilitiesForExcel.RangeNumberFormatCurrency ]
                    },
                    new ColumnInfoExportExcel()
                    {
                        CellTitleData = "Descuento",
                        RequireTotal = true,
                        ActionsOnColumn = [ UtilitiesForExcel.RangeNumberFormatCurrency ]
                    },
                    new ColumnInfoExportExcel()
                    {
                        CellTitleData = "Neto-Desc",
                        RequireTotal = true,
                        ActionsOnColumn = [ UtilitiesForExcel.RangeNumberFormatCurrency ]
                    },
                    new ColumnInfoExportExcel()
                    {
                        CellTitleData = "Impuesto",
                        RequireTotal = true,
                        ActionsOnColumn = [ UtilitiesForExcel.RangeNumberFormatCurrency ]
                    },
                    new ColumnInfoExportExcel()
                    {
                        CellTitleData = "Total",
                        RequireTotal = true,
                        ActionsOnColumn = [ UtilitiesForExcel.RangeNumberFormatCurrency ]
                    }
                ]));

                //Obtener la posicion donde iran las funciones una sola vez
                if (widthColumns.Any(x => x.RequireTotal))
                {
                    // Indexes start at 1 to match the 1-based column numbers that
                    // GetExcelColumnName receives.
                    var index = 1;
                    // For the product case, this gives [4, 7, 8, 9, 10, 11]. For agent or
                    // customer, it gives [4, 5, 6, 7, 8].
                    var positionsTotals = widthColumns.Select(x => (Index: index++, Column: x)).Where(x => x.Column.RequireTotal).Select(x => x.Index).ToList();
                    // The "Total" label goes in the column just left of the first total column
                    // (column 3 in every case here). If the first total column were column 1, the
                    // label index would clash with a total column and no label would be written.
                    var indexRowHeader = positionsTotals[0] <= 1 ? 1 : positionsTotals[0] - 1;
                    // The lambda captures widthColumns and indexRowHeader by reference, so the
                    // list must not be changed after this method returns.
                    totalsFuncBuilder = (param) => 
                    {
                        var ret = new List<object>();
                        // Exactly one cell is produced per column, so the totals row lines up with
                        // the data rows.
                        for (int i = 1; i <= widthColumns.Count; i++)
                        {
                            if (widthColumns[i - 1].RequireTotal)
                            {
                                // If column 4 maps to D, then data rows 5 to 20 give
                                // "=SUM(D5:D20)".
                                var com = UtilitiesForExcel.GetExcelColumnName(i);
                                ret.Add($"=SUM({com}{param.startData}:{com}{param.endData})");
                            }
                            else if (i == indexRowHeader)
                            {
                                // The label cell is written as text. It is only reachable for a
                                // column that does not itself require a total.
                                ret.Add("Total");
                            }
                            else
                            {
                                ret.Add("");
                            }
                        }

                        return ret;
                    };
                    // The label column is prepended to the total columns before the segments are
                    // computed. The resulting segments are split into chunks of at most
                    // MaxRangesByExcelRange, and the chunks are computed once and reused for every
                    // totals row.
                    var consecutiveTotalSegments = EnumerableExtensions.AnalysisOfConsecutiveNumberRanges([indexRowHeader, .. positionsTotals]).SplitInSegments(this.MaxRangesByExcelRange).Select(x => x.ToList()).ToList();
                    rangesTotalSumBuilder = (rowTotal) => 
                    {
                        return consecutiveTotalSegments.Select(consecutiveSplit =>
                        {
                            // A segment whose Left equals Right becomes a single cell such as
                            // "C10". Otherwise it becomes a range such as "G10:K10", and the
                            // segments of one chunk are joined with commas, giving one string per
                            // chunk.
                            return string.Join(",", consecutiveSplit.Select(segment => segment.Left == segment.Right ? $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}" :
                                                                                        $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}:{UtilitiesForExcel.GetExcelColumnName(segment.Right)}{rowTotal}")
                                                                                );
                        });
                    };
                }

                // The combined styles are derived from the final column list, after the
                // case-specific and common columns are both in place.
                return new InfoCaseSalesSummarized(funcGroupKeyBuilder, funcHeaderCode, funcTitles, widthColumns, funcHedearValues, totalsFuncBuilder, rangesTotalSumBuilder, GetCombinedStyles(widthColumns));
            }

            // Forma para obtener los valores o info de la agrupación por producto
            HeaderValue<MovementDetail, IEnumerable<object>> GetHeaderValuesByProduct(IGrouping<object, MovementDetail> groupMovementEntity)
            {
                // AcumulateValuesSales supplies the group's header movement and its summed units,
                // net, discount, tax and total.
                var info = AcumulateValuesSales(groupMovementEntity);
                                        
                // Values follow the product column order: blank, code, name, units, unit
                // abbreviation, price, net, discount, net minus discount, tax, total. The inline
                // labels sit one value ahead of the value they describe. Price is written as
                // interpolated text, so it uses current-culture formatting and is not a number.
                return new(info.Header, EnumerableExtensions.IteratorParams<object>([
                    ""/*Codigo*/, UtilitiesForExcel.NormaliceTextCodesForExcel(info.Header.ProductCode) ?? ""/*Nombre*/, info.Header.ProductName?.Normalize().Trim() ?? ""/*Unidades*/,
                    info.Value.AcuUnits/*UM*/, info.Header.Abbreviation?.Normalize().Trim() ?? ""/*Precio*/, $"{info.Header.Price}"/*Neto*/,
                    info.Value.AcuNet/*Descuento*/, info.Value.AcuDiscount/*Net_Desc*/, info.Value.AcuNet - info.Value.AcuDiscount/*Impuesto*/, 
                    info.Value.AcuTax/*Total*/, info.Value.AcuTotal
                ]));
            }

            // Forma para obtener los valores o info de la agrupación por agente
            HeaderValue<MovementDetail, IEnumerable<object>> GetHeaderValuesByAgent(IGrouping<object, MovementDetail> groupMovementEntity)
            {
                // The same accumulation is used here, but units and price are not written because
                // the agent layout has no such columns.
                var info = AcumulateValuesSales(groupMovementEntity);

                // Eight values match the eight agent columns. Null codes or names become empty
                // strings, and names are Unicode-normalized and trimmed.
                return new(info.Header, EnumerableExtensions.IteratorParams<object>([
                    ""/*Codigo*/, UtilitiesForExcel.NormaliceTextCodesForExcel(info.Header.CodeAgent) ?? ""/*Nombre*/, info.Header.NameAgent?.Normalize().Trim() ?? "",
                    info.Value.AcuNet/*Neto*/, info.Value.AcuDiscount/*Descuento*/, info.Value.AcuNet - info.Value.AcuDiscount/*Netodesc*/,
                    info.Value.AcuTax/*Impuesto*/, info.Value.AcuTotal
                ]));
            }

            // Forma para obtener los valores o info de la agrupación por cliente
            HeaderValue<MovementDetail, IEnumerable<object>> GetHeaderValuesByCustumer(IGrouping<object, MovementDetail> groupMovementEntity)
            {
                // The customer case reuses the accumulation unchanged, and only the header fields
                // read from it differ.
                var info = AcumulateValuesSales(groupMovementEntity);

                // The customer row mirrors the agent row, taking its code and name from the
                // customer/provider fields of the header movement.
                return new(info.Header, EnumerableExtensions.IteratorParams<object>([
                    ""/*Codigo*/, UtilitiesForExcel.NormaliceTextCodesForExcel(info.Header.CodeCustumerProvider) ?? ""/*Nombre*/, info.Header.NameCustumerProvider?.Normalize().Trim() ?? "",
                    info.Value.AcuNet/*Neto*/, info.Value.AcuDiscount/*Descuento*/, info.Value.AcuNet - info.Value.AcuDiscount/*Netodesc*/,
                    info.Value.AcuTax/*Impuesto*/, info.Value.AcuTotal
                ]));
            }

    }
}
