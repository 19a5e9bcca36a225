/*
 * Builds the cell values and Excel range addresses for a sales report worksheet. GetMovementAndSub
 * turns one movement into one entry per characteristic or layer sub-movement, or into a single
 * placeholder entry. The body, characteristic and layer row builders return value lists whose
 * positions must match the same columns. The characteristic and layer rows pad the leading columns
 * with blanks before their own values. The footer builders emit SUM and SUMIF formulas over a row
 * span, and the style helpers join column segments into comma-separated A1 addresses that are
 * styled through a COM wrapper released after use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    partial class SalesReportViewModel : DocumentViewModelBase
    {
        /// <summary>
        /// The currency is adjusted first and the classifier values are loaded afterwards, on the
        /// movement returned by the first call.
        /// </summary>
        private MovementDetail WrapperTryAjustCurrency(MovementDetail mov) => mov
                .GetMovementWithAjustCurrencyIfRequire(true)
                .GetMovementWithLoadValuesOfClassifiers(this.ClassificationAgent, this.ClassificationCustomer, this.ClassificationProduct, false);

        //Sección X: Estructura interna de la fila con todos sus movimientos internos para el buble mediante la jerarquía.
        private IEnumerable<HeaderValue<MovementDetail, (int index, object structureSubMovement)>> GetMovementAndSub(MovementDetail movementOwner, CancellationToken cancellationToken)
        {
            // The list stays null when neither existence-control bit is set, and that sends
            // execution to the single placeholder branch below.
            IEnumerable<object> list = null;
            // Characteristics are tested before lots, so a movement with both bits set gets only
            // its characteristic sub-movements.
            if (UtilitiesForComercial.CCONTROLEXISTENCIA.Caracteristicas.ContainsBit(movementOwner.ExistenceControl))
            {
                list = movementRepository
                    .GetMovementsCharacteristic(movementOwner.IdMovent, movementOwner.IdWarehouse, cancellationToken)
                    .OrderBy(movementSubDetail => movementSubDetail.IdMovement);
            }
            else if (UtilitiesForComercial.CCONTROLEXISTENCIA.Lotes.ContainsBit(movementOwner.ExistenceControl))
            {
                list = movementRepository
                    .GetMovementsLayers(movementOwner.IdMovent, cancellationToken)
                    .OrderBy(movementSubDetail => movementSubDetail.IdMovement);
            }

            // The pattern "is var" always matches, even when the list is null, so "?.MoveNext() ??
            // false" handles a null list. A sequence with no items also falls through to the
            // placeholder branch.
            if (list?.GetEnumerator() is var enumerator && (enumerator?.MoveNext() ?? false))
            {
                // Este contador garantiza que los objetos son consecutivos.
                int keySubRow = 1;

                // Los objetos no vacios entran aquí.
                do {
                    // keySubRow starts at 1 and grows by one for each yielded item, so three
                    // layers get the keys 1, 2 and 3.
                    yield return new HeaderValue<MovementDetail, (int, object)>(movementOwner, (keySubRow++, enumerator.Current));
                } while (enumerator.MoveNext());
            }
            else
            {
                // Este objeto es colocado por obligación.
                yield return new HeaderValue<MovementDetail, (int, object)>(movementOwner, (1, null));
            }
        }

        /// <summary>
        /// Composes a mode description from the required classifiers and a filter summary, then
        /// returns whatever tuple the title helper produces after writing the titles.
        /// </summary>
        private (int, int) CreateTitles(Excel.Workbook wb, Excel.Worksheet ws, FilterReport filter, List<object> titles, bool requireClaAgent, bool requireClaCustomer, bool requireClaProduct, bool isEnabledSAAgent, bool isEnabledSACustomer)
        {
            var text = "Modo tabla con";
            // With no classifiers the text reads "Modo tabla con sin clasificadores". With agent
            // and product it reads "Modo tabla con Con clasificadores de: Agente, Producto",
            // joined in the fixed order Agente, Cliente, Producto.
            if (requireClaAgent == false && requireClaCustomer == false && requireClaProduct == false)
            {
                text += " sin clasificadores";
            }
            else
            {
                text += " Con clasificadores de: ";

                List<string> clasificadoresRequeridos = new List<string>();
                if (requireClaAgent)
                {
                    clasificadoresRequeridos.Add("Agente");
                }
                if (requireClaCustomer)
                {
                    clasificadoresRequeridos.Add("Cliente");
                }
                if (requireClaProduct)
                {
                    clasificadoresRequeridos.Add("Producto");
                }

                text += string.Join(", ", clasificadoresRequeridos);

                clasificadoresRequeridos.Clear();
                clasificadoresRequeridos = null;
            }

            // The dates use the dd/MM/yyyy format, and the product range is always included. The
            // agent and customer ranges are appended only when their flags are enabled.
            var textFilter = $"Fecha inicial: {filter.InitialDate:dd/MM/yyyy}  Fecha final: {filter.FinalDate:dd/MM/yyyy}";
            textFilter += "  Producto inicial: " + filter.InitialCode +
                          "  Producto final: " + filter.FinalCode;
            if (isEnabledSAAgent)
            {
                textFilter += "  Agente inicial: " + filter.InitialCodeAgent +
                              "  Agente final: " + filter.FinalCodeAgent;
            }
            if (isEnabledSACustomer)
            {
                textFilter += "  Cliente inicial: " + filter.InitialCodeCustumerProvider +
                              "  Cliente final: " + filter.FinalCodeCustumerProvider;
            }

            return UtilitiesForExcel.TitlesStandardTryVBAOrRegular(wb, ws, titles, "Reporte de ventas", text, textFilter, false);
        }

        //Sección 3: Cuerpo del documento (filas).
        private List<object> GetValuesForBodyRow(MovementDetail movementOwner, List<SelectItem> listDocumentPlusChecked, List<SelectItem> listMovementPlusChecked)
        {
            // The first cell is left blank. The date cell is written as a formula: the custom
            // format "yyyy,MM,dd" copies the commas literally, which produces DATE(year,month,day)
            // so that Excel stores a real date.
            List<object> list = new List<object>
            {
                "",
                movementOwner.Serie.Normalize(),
                UtilitiesForExcel.NormaliceTextCodesForExcel(movementOwner.Folio.ToString()),
                $"=DATE({movementOwner.Date:yyyy,MM,dd})"
            };

            // One value is added per checked document extra. The characteristic and layer rows add
            // one blank per checked item, so the count must stay equal in all three builders.
            var valuesDocumentsPlus = MapperMovementWithListDocumentPlus(listDocumentPlusChecked, movementOwner);
            if (valuesDocumentsPlus != null) list.AddRange(valuesDocumentsPlus);
            list.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(movementOwner.CodeAgent));
            list.Add(movementOwner.NameAgent?.Normalize().Trim() ?? "");
            list.Add(UtilitiesForExcel.NormaliceTextCodesForExcel(movementOwner.ProductCode));
            list.Add(movementOwner.ProductName?.Normalize().Trim() ?? "");

            var valuesMovementPlus = MapperMovementWithListMovementsPlus(listMovementPlusChecked, movementOwner);
            if (valuesMovementPlus != null) list.AddRange(valuesMovementPlus);
            list.Add(movementOwner.Units);
            list.Add(movementOwner.Price);
            list.Add(movementOwner.Net);
            list.Add(movementOwner.Discounts);
            // The net amount minus the discounts is computed here for a subtotal column placed
            // between the discounts and the tax.
            list.Add(movementOwner.Net - movementOwner.Discounts);
            list.Add(movementOwner.Taxe);
            list.Add(movementOwner.Total);
            return list;
        }

        /// <summary>
        /// The padding mirrors the body row: 4 fixed cells, one per document extra, 4 agent and
        /// product cells, one per movement extra, then 7 amount cells. The description and the
        /// units therefore land in the two columns after the Total column.
        /// </summary>
        private static List<object> GetValuesForCharacteristicRow(MovementCharacteristic movementCharacteristic, List<SelectItem> listDocumentPlusChecked, List<SelectItem> listMovementPlusChecked)
        {
            List<object> list = new List<object> { "", "", "", "" };
            foreach (var documentPlus in listDocumentPlusChecked) { list.Add(""); }
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            foreach (var movementPlus in listMovementPlusChecked) { list.Add(""); }
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            // Only characteristics whose id is positive are joined, using " - ". For example, if
            // only the first and third ids are set, the text is the first characteristic, then " -
            // ", then the third. The separator before the third is added because the first id is
            // positive.
            string text = "";
            if (movementCharacteristic.IdCharacteristicValue1 > 0)
                text += movementCharacteristic.Characteristic1;
            if (movementCharacteristic.IdCharacteristicValue2 > 0)
            {
                if (movementCharacteristic.IdCharacteristicValue1 > 0)
                    text += " - ";
                text += movementCharacteristic.Characteristic2;
            }
            if (movementCharacteristic.IdCharacteristicValue3 > 0)
            {
                if (movementCharacteristic.IdCharacteristicValue1 > 0 || movementCharacteristic.IdCharacteristicValue2 > 0)
                    text += " - ";
                text += movementCharacteristic.Characteristic3;
            }
            list.Add(text);
            list.Add(movementCharacteristic.Units);
            return list;
        }

        /// <summary>
        /// Uses the same blank padding as the characteristic row, so the lot data starts in the
        /// first column after Total.
        /// </summary>
        private static List<object> GetValuesForLayerRow(MovementLayer movementLayer, List<SelectItem> listDocumentPlusChecked, List<SelectItem> listMovementPlusChecked)
        {
            List<object> list = new List<object> { "", "", "", "" };
            foreach (var documentPlus in listDocumentPlusChecked) { list.Add(""); }
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            foreach (var movementPlus in listMovementPlusChecked) { list.Add(""); }
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");

            // An empty lot number or "0" counts as no lot, and the three lot cells are then left
            // blank. Otherwise the cells are the lot number, a blank and the expiration date as a
            // DATE formula.
            if (!string.IsNullOrEmpty(movementLayer.LotNumber) && !movementLayer.LotNumber.Equals("0"))
            {
                list.Add(movementLayer.LotNumber);
                list.Add("");
                list.Add($"=DATE({movementLayer.ExpirationDate:yyyy,MM,dd})");
            }
            else
            {
                list.Add("");
                list.Add("");
                list.Add("");
            }
            // The serial number always takes one cell, blank when it is empty.
            if (!string.IsNullOrEmpty(movementLayer.NumberSerie)) list.Add(movementLayer.NumberSerie);
            else list.Add("");
            // The customs cells are appended only for a petition that is present and not "0".
            // Otherwise the row ends right after the serial-number cell, with no trailing blanks.
            if (!string.IsNullOrEmpty(movementLayer.Petition) && !movementLayer.Petition.Equals("0"))
            {
                list.Add(movementLayer.Petition);
                list.Add($"=DATE({movementLayer.PetitionDate:yyyy,MM,dd})");
                list.Add(movementLayer.CustomsNumber);
                list.Add(movementLayer.Customs);
                list.Add(movementLayer.KeySat);
                // A NaN exchange rate is written as an empty cell instead of a number.
                if (double.IsNaN(movementLayer.ExchangeRate))
                    list.Add("");
                else
                    list.Add(movementLayer.ExchangeRate);
            }
            return list;
        }

        /// <summary>
        /// The lambda captures index, so numbering starts at the given value and rises by one for
        /// each column as the sequence is enumerated.
        /// </summary>
        private static IEnumerable<HeaderValue<int, ColumnInfoExportExcel>> GetColumnsWithIndex(IEnumerable<ColumnInfoExportExcel> columns, int index) =>
            columns.Select(x => new HeaderValue<int, ColumnInfoExportExcel>(index++, x));

        /// <summary>
        /// i runs from 1 to match Excel's 1-based column numbers. A column that needs a total takes
        /// precedence over the label, even at indexLabel. For example, column 3 over rows 5 to 20
        /// gives "=SUM(C5:C20)" when column 3 is named C.
        /// </summary>
        private static List<object> GetValuesForFooters((int rowInitial, int rowFinal) param, List<ColumnInfoExportExcel> columns, int indexLabel, string leyendTotal)
        {
            List<object> list = new List<object>();

            for (int i = 1; i <= columns.Count; i++)
                if (columns[i - 1].RequireTotal)
                {
                    string letter = UtilitiesForExcel.GetExcelColumnName(i);
                    list.Add($"=SUM({letter}{param.rowInitial}:{letter}{param.rowFinal})");
                }
                else if (i == indexLabel)
                    list.Add(leyendTotal);
                else list.Add("");
            return list;
        }

        /// <summary>
        /// SUMIF adds only the rows whose label column holds leyendTotal, so the grand total counts
        /// the subtotal rows and skips the detail rows. For example, with the label in column A and
        /// the total in column C, rows 5 to 40 give SUMIF($A5:$A40,"Total",C5:C40).
        /// </summary>
        private static List<object> GetValuesForGeneralTotal((int rowInitial, int rowFinal) param, List<ColumnInfoExportExcel> columns, int indexLabel, string leyendTotal)
        {
            List<object> list = new List<object>();

            string leyendColumnName = UtilitiesForExcel.GetExcelColumnName(indexLabel);

            for (int i = 1; i <= columns.Count; i++)
                if (columns[i - 1].RequireTotal)
                {
                    string letter = UtilitiesForExcel.GetExcelColumnName(i);
                    list.Add($"=SUMIF(${leyendColumnName}{param.rowInitial}:${leyendColumnName}{param.rowFinal},\"{leyendTotal}\",{letter}{param.rowInitial}:{letter}{param.rowFinal})");
                }
                else if (i == indexLabel)
                    list.Add("Total General");
                else list.Add("");
            return list;
        }

        /// <summary>
        /// Each inner list becomes one comma-separated address on rowTotal. A segment whose Left
        /// equals Right becomes a single cell, and any other segment becomes a Left:Right span.
        /// </summary>
        private static IEnumerable<string> GetRangesSubSplitForStyleTotalBar(int rowTotal, List<List<RangeConsecutiveNumber>> consecutiveTotalSegments) => consecutiveTotalSegments.Select(consecutiveSplit => string.Join(",", consecutiveSplit
                .Select(segment => segment.Left == segment.Right ? $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}" :
                                        $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}:{UtilitiesForExcel.GetExcelColumnName(segment.Right)}{rowTotal}")));

        /// <summary>
        /// The range starts at column A and ends at lastColumn, covering the rows from rowIni to
        /// rowFin.
        /// </summary>
        private static string GetRangeStyleTitlesFragmentGroup((int rowIni, int rowFin) x, string lastColumn) => $"A{x.rowIni}:{lastColumn}{x.rowFin}";

        /// <summary>
        /// Each data segment contributes the total-bar addresses for the row just below its final
        /// row. The segments are taken in descending order of their starting rows.
        /// </summary>
        private static List<string> GetRangesForStyleTotalBar(WorksheetPropertiesSalesDetailed wsPropItem, InfoCaseSalesDetailed infoCase)
        {
            return wsPropItem
                .SegmentsData
                .OrderByDescending(param => param.rowIni)
                .SelectMany(param => infoCase.GetRangesSubSplitForStyleTotalBar(param.rowFin + 1))
                .ToList();
        }

        /// <summary>
        /// Each segment becomes a column span from RowInitialValues to RowIteration. The spans are
        /// joined with commas into one multi-area address, so a single Range call styles every
        /// segment at once.
        /// </summary>
        private static void ApplyStyleDefinition(WorksheetPropertiesSalesDetailed wsPropItem, (Action<Excel.Range> applyAction, List<RangeConsecutiveNumber> segmentsToApply) styleDefinition)
        {
            string specific = string.Join(",", styleDefinition.segmentsToApply
                .Select(segment => segment.Left == segment.Right ? $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{wsPropItem.RowInitialValues}:{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{wsPropItem.RowIteration}" : $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{wsPropItem.RowInitialValues}:{UtilitiesForExcel.GetExcelColumnName(segment.Right)}{wsPropItem.RowIteration}"));
            // The using block disposes the wrapper once the style action returns.
            using (var range = new ComWrapper<Excel.Range>(((Excel._Worksheet)wsPropItem.Worksheet).Range[specific]))
                styleDefinition.applyAction.Invoke(range.ObjectCOM);
        }
    }
}
