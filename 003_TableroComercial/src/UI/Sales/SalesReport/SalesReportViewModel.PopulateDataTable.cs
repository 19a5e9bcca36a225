/*
 * Builds the sales report on a background task and returns whether it finished. The checked
 * documents and movements and the filter are captured first, on the calling thread. The report
 * type then picks a movement repository query, and its result goes to the matching export method.
 * Cancelling the shared token source ends the work with false. LetterRows turns runs of column
 * numbers into Excel cell or range addresses for one row.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.Enums;
using SDKCONTPAQ.BEANS;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;

using static Tablero_Comercial.Domain.Enums.StructureEnumerables;
using System.ComponentModel.DataAnnotations;

using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    partial class SalesReportViewModel : DocumentViewModelBase
    {
        public async Task<bool> PopulateDataTable()
        {
            // Temp path plus a GUID in "N" format. It is only used to delete that path when the
            // work is cancelled.
            var filename = string.Format("{0}_{1}", Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            // Only checked items are kept, copied into new lists before the background task
            // starts. If the source collection is null, null is passed to the repository instead
            // of an empty list.
            var listOfDocumentPlusChecked = ListOfDocument != null ? ListOfDocument.Where(t => t.IsChecked == true).ToList() : null;

            var listOfMovementPlusChecked = ListOfMovement != null ? ListOfMovement.Where(t => t.IsChecked == true).ToList() : null;
            var filterReport = FilterReport;

            // Taken from the shared token source, so cancelling that source ends both the
            // repository queries and the exports.
            var cancellationToken = cancellationTokenSourceReport.Token;

            return await Task.Run(async () =>
            {
                var compareReportEnum = filterReport.ReportTypeData;

                // Read before the switch for every report type, though only the sales branch uses
                // its Difference value.
                var reportDifferenceResult = effectRepository.GetUserDateCommercialConfig();
                // For sales and returns, drop any total column whose Id has the CCOMISION_12 bit
                // set. Movement reports keep every column.
                var filterTotalColumns = compareReportEnum == CREPORTTIPODATO.DatosVentasDevoluciones
                    ? FilterReport.TotalColumns.Where(totalColumns => Domain.Enums.EnumExtensionsControl.NotContainsBit(totalColumns.Id, CTOTALESREPORTE.CCOMISION_12))
                    : FilterReport.TotalColumns;
                try
                {
                    // A report type that matches neither case exports nothing and still returns
                    // true.
                    switch (compareReportEnum)
                    {
                        case CREPORTTIPODATO.DatosVentasDevoluciones:
                            {
                                var clientsWithMovents = await movementRepository.GetSalesClientsWithUserConfig(filterReport.InitialDate, filterReport.FinalDate, cFiltrosAdicionales.Cliente, listOfDocumentPlusChecked, listOfMovementPlusChecked, reportDifferenceResult.Difference, departmentSelections, cancellationToken);

                                // Task.Delay(0) is already complete, so this await ends when the
                                // export ends. Exceptions other than cancellation are not caught
                                // here and reach the caller.
                                await Task.WhenAll(Task.Run(() => ExportSalesSummaryAsReport(clientsWithMovents, filterTotalColumns, cancellationToken)), Task.Delay(0));

                                break;
                            }
                        case CREPORTTIPODATO.DatosMovimientos:
                            {
                                var movementsDetail = await
                                    movementRepository
                                        .GetMovements(
                                                      filterReport.InitialDate,
                                                      filterReport.FinalDate,
                                                      listOfDocumentPlusChecked,
                                                      listOfMovementPlusChecked,
                                                      departmentSelections,
                                                      cancellationToken);

                                // For each header group, pairs every movement with its
                                // sub-details. Characteristics are used when the existence control
                                // has the Caracteristicas bit, otherwise lots when it has the
                                // Lotes bit, otherwise null. Characteristics are checked first, so
                                // they win if both bits are set. Select is lazy, so these
                                // repository calls run only when the export enumerates the
                                // records.
                                Func<HeaderEnumerable<MovementDetail>, GroupEntity<MovementDetail, object>> groupEntitySelector =
                                    tupleHeaderAndGroupEntity => new GroupEntity<MovementDetail, object>(
                                        tupleHeaderAndGroupEntity.Header,
                                        tupleHeaderAndGroupEntity.Elements.Select(movementOwner =>
                                        {
                                            IEnumerable<object> movementSubDetails = null;
                                            if (EnumExtensionsControl.ContainsBit(UtilitiesForComercial.CCONTROLEXISTENCIA.Caracteristicas, movementOwner.ExistenceControl))
                                            {
                                                movementSubDetails = movementRepository
                                                    .GetMovementsCharacteristic(movementOwner.IdMovent, movementOwner.IdWarehouse, cancellationToken)
                                                    .OrderBy(movementSubDetail => movementSubDetail.IdMovement);
                                            }
                                            else if (EnumExtensionsControl.ContainsBit(UtilitiesForComercial.CCONTROLEXISTENCIA.Lotes, movementOwner.ExistenceControl))
                                            {
                                                movementSubDetails = movementRepository
                                                    .GetMovementsLayers(movementOwner.IdMovent, cancellationToken)
                                                    .OrderBy(movementSubDetail => movementSubDetail.IdMovement);
                                            }
                                            return new GroupRecord<MovementDetail, object>(movementOwner, movementSubDetails);
                                        }));

                                // The selector is passed unevaluated, so sub-detail lookups happen
                                // inside the export under the same token.
                                await Task.WhenAll(Task.Run(() => ExportMovementsAsReport(movementsDetail, filterTotalColumns, groupEntitySelector, cancellationToken)), Task.Delay(0));

                                break;
                            }
                    }

                }
                catch (OperationCanceledException)
                {
                    // File.Delete does not throw when no file exists at that path.
                    File.Delete(filename);
                    return false;

                }
                return true;
            });
        }

        /// <summary>
        /// Returns a function of the row number. Each inner list becomes one comma-joined string. A
        /// segment with Left equal to Right gives a single cell, and any other gives a range. For
        /// row 10, segments (1,1) and (3,5) give "A10,C10:E10", if GetExcelColumnName maps 1, 3 and
        /// 5 to A, C and E.
        /// </summary>
        internal static Func<int, IEnumerable<string>> LetterRows(List<List<RangeConsecutiveNumber>> consecutiveTotalSegments) =>
            rowTotal =>
                consecutiveTotalSegments.Select(consecutiveSplit =>
                    string.Join(",", consecutiveSplit.Select(
                                                        segment => segment.Left == segment.Right ?
                                                            $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}"
                                                            : $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{rowTotal}:{UtilitiesForExcel.GetExcelColumnName(segment.Right)}{rowTotal}")));
    }
}
