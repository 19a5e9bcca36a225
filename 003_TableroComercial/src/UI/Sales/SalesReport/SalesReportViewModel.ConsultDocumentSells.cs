/*
 * Builds a sales report in a new Excel workbook. It starts Excel through COM wrappers, reads the
 * configuration for the selected filters, queries the sales movements, writes the titles on the
 * first sheet, then groups and orders the movements and writes them out in chunks sized to the
 * sheet's row budget. Progress labels are updated along the way. The workbook is saved and Excel
 * quit at the end, and the worksheet properties are disposed in the finally block even when a step
 * throws.
 */
using Newtonsoft.Json;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Tablero_Comercial.Domain.Utilities;
using static Tablero_Comercial.UI.Sales.SalesReport.SalesReportViewModel;

namespace Tablero_Comercial.UI.Sales.SalesReport;
internal partial class SalesReportViewModel : DocumentViewModelBase
{
    public async Task<bool> ConsultDocumentSells()
    {
        // Both wrappers are using declarations, so they are disposed when the method exits, after
        // the finally block; the workbook is disposed before the application because disposal runs
        // in reverse order.
        using var ComObj = new ComWrapper<Microsoft.Office.Interop.Excel.Application>(new Microsoft.Office.Interop.Excel.Application());
        using var wb = new ComWrapper<Microsoft.Office.Interop.Excel.Workbook>(ComObj.ObjectCOM.Workbooks.Add(System.Reflection.Missing.Value));

        // Starts as null so the finally block's null-conditional call is skipped if an exception
        // occurs before the list is built.
        List<WorksheetPropertiesSalesDetailed> worksheetProperties = null;
        try
        {
            ProgressBarContext.DescriptionLabelProgress = "Proceso General 1 / 9 Iniciando instancia de Microsoft Excel";
            ProgressBarContext.IsIndeterminate = true;
            ProgressBarContext.VisibilityProgress = System.Windows.Visibility.Visible;

            ProgressBarContext.DescriptionLabelProgress = "Proceso General 2 / 9 Obteniendo configuración para los filtros seleccionados";
            var infoCase = ConfigurationInfo(filterReport.GroupDocument, listOfDocumentPlusChecked, listOfMovementPlusChecked);


            ProgressBarContext.DescriptionLabelProgress = "Proceso General 3 / 9 Consultando base de datos";
            var groupedInvoices = (await DocumentRepository.GetDocumentSells(filterReport, cancellationToken, RuntimeEnvironment.LevelUser));

            ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {1} / {3} Insertando títulos : Hoja {1}";
            var workSheet = (Microsoft.Office.Interop.Excel.Worksheet)wb.ObjectCOM.Worksheets[1];
            // The returned tuple supplies the first value row (Item1) and the starting iteration
            // row (Item2) for the first sheet.
            var initialRowsValues = infoCase.InsertTitles(wb.ObjectCOM, workSheet, filterReport, infoCase.Columns.Select(x => (object)x).ToList());

            int rowInitialValues = initialRowsValues.Item1;
            int rowIter = initialRowsValues.Item2;

            worksheetProperties = new List<WorksheetPropertiesSalesDetailed>
                    {
                        new WorksheetPropertiesSalesDetailed
                        {
                            NumberSheet = 1,
                            Worksheet = workSheet,
                            RowInitialValues = rowInitialValues,
                            RowIteration = rowIter,
                        },
                    };

            int horizontalSpace = 2;
            // Rows left for data below the titles, minus the horizontal spacing; e.g. with
            // rowInitialValues 5 this is 1000000 - 5 + 1 - 2 = 999994.
            int rowsInsertedViaRange = 1000000 - rowInitialValues + 1 - horizontalSpace;
            int verticalSpaceLastRow = 1;

            // Three header rows are reserved when GroupDocument is its default value and two
            // otherwise.
            int spacesHeaderGroup = filterReport.GroupDocument == default(TypeGroupDocument)
                                                                ? 3
                                                                : 2;

            // Continuing the example with the default group: 999994 - 3 - 1 = 999990 rows per
            // group entity.
            var maxSpaceByGroupEntity = rowsInsertedViaRange
                                            - spacesHeaderGroup
                                            - verticalSpaceLastRow;

            var maxSpaceByGroupRecord = maxSpaceByGroupEntity;

            // Deferred PLINQ query: nothing runs until it is enumerated inside
            // AddRecordAndGetGroupEntityMaterializedInWorksheet. Cancelling the token makes
            // enumeration throw OperationCanceledException. Groups are ordered by the configured
            // selector, then by the date of each group's first movement.
            var materializedEntity = groupedInvoices
                          .AsParallel()
                          .WithCancellation(cancellationToken)
                          .WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor())
                          .Select(x => x)
                          .GroupBy(x => x.IdDocument)
                          .SelectMany(x => x)
                          .GroupBy(infoCase.GroupBySelector)
                          .Select(x => (HeaderEnumerable<MovementDetail>)x)
                          .OrderBy(infoCase.OrderBySelector)
                          .ThenBy(x => x.Elements.First().Date)
                          .Select(x => new GroupEntity<MovementDetail, object>(x))
                          .SelectMany(x => GetGroupEntityMaterialized(x, maxSpaceByGroupEntity, maxSpaceByGroupRecord));


            // ToList forces the whole pipeline, and its result replaces the single-sheet list with
            // the properties of every sheet written.
            worksheetProperties = AddRecordAndGetGroupEntityMaterializedInWorksheet(materializedEntity,
                                                                                    wb.ObjectCOM,
                                                                                    worksheetProperties[0],
                                                                                    spacesHeaderGroup,
                                                                                    verticalSpaceLastRow,
                                                                                    horizontalSpace,
                                                                                    infoCase)
                                                                                    .ToList();

            // Runs only after all sheets exist so panes and styles reach each of them.
            InsertFrozenPanesAndDefaultStyle(worksheetProperties, infoCase);

            ProgressBarContext.DescriptionLabelProgress = "Proceso General 9 / 9 Guardando";
            ProgressBarContext.IsIndeterminate = true;
            // Saving and quitting happen here, before the using wrappers release the COM objects.
            UtilitiesForExcel.SaveWorkbookAndQuitApplication(ComObj.ObjectCOM, wb.ObjectCOM, filename);
        }
        finally
        {
            // Releases each sheet's resources on both success and failure.
            worksheetProperties?.ForEach(x => x.Dispose());
        }

        // Reached only when no exception was thrown; errors propagate to the caller instead of
        // yielding false.
        return true;

    }

}
