using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Enums;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;
using Tablero_Comercial.Domain.Interfaces;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.UI.Sales.SalesReport
{
    /// <summary>   Esta es la ventana de reporte comercial. </summary>
    partial class SalesReportViewModel : DocumentViewModelBase
    {
        /// <summary>   El exportador de Excel. </summary>
        public void ExportExcel()
        {
            // All the work runs off the UI thread. The cancellation token also stops the task
            // before it starts.
            Task.Run(async () =>
            {
                // Declared outside the try so the finally block can release whatever sheets were
                // created.
                List<WorksheetPropertiesSalesDetailed> worksheetPropertiesSales = null;

                ProgressBarContext.DescriptionLabelProgress = "Proceso General 1 / 6 Iniciando instancia de Microsoft Excel";
                ProgressBarContext.IsIndeterminate = true;
                ProgressBarContext.VisibilityProgress = Visibility.Visible;

                //Creamos la instancia de la aplicación de Excel
                using ComWrapper<Microsoft.Office.Interop.Excel.Application> applicationWrapper = new((Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"))));
                //Creamos un nuevo libro en el Excel
                using ComWrapper<Microsoft.Office.Interop.Excel.Workbook> WorkbookWrapper = new(applicationWrapper.ObjectCOM.Workbooks.Add(Type.Missing));

                try
                {
                    //Obtenemos la definición de las columnas y estilos que tendran el documento
                    ProgressBarContext.DescriptionLabelProgress = "Proceso General 2 / 6 Obteniendo configuración para los filtros seleccionados";
                    ColumnInfoExportExcel[] columnsInfo = GetInfoExcelProperties().ToArray();
                    List<(Action<Microsoft.Office.Interop.Excel.Range> Action, List<RangeConsecutiveNumber> RangesConsecutiveNumber)> stylesColumns = GetCombinedStyles(columnsInfo);

                    //Obtenemos la descripción de las columnas
                    var bodyFirstRow = columnsInfo.Select<ColumnInfoExportExcel, object>(x => x.Title).ToList();

                    //Función para extraer los totales que se agregaran.
                    int[] indexBarTotal = GetIndexsOfColumnsRequireTotal(columnsInfo)?.ToArray();
                    //Obtenemos si se requeriran totales
                    bool totalRequire = indexBarTotal?.Any() == true;
                    // Distance of the first total column from column 1, used to line up the total
                    // bar. For example, a first total index of 3 gives an offset of 2, and an
                    // index of 0 gives 1. With no totals the offset is 0 and is not used.
                    uint indexBarTotalOffSet = totalRequire ? (uint)Math.Abs(indexBarTotal[0] - 1) : 0;

                    // Obtener los rangos consecutivos numerados únicos para aplicar los totales.
                    var uniqueConsecutiveIndexesOfColumnsThatRequireTotals = totalRequire ? GetUnifiedConsecutiveIndexesOfColumnsThatRequireTotals(indexBarTotal, indexBarTotalOffSet, true).ToArray() : null;

                    ProgressBarContext.DescriptionLabelProgress = "Proceso General 3 / 6 Consultando base de datos";
                    // The query honours the same cancellation token. Cancelling here still reaches
                    // the finally block.
                    var movements = await DocumentRepository.GetDocumentSells(filterReport, cancellationToken, Domain.RuntimeEnvironment.LevelUser);

                    ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {1} / 3 Insertando títulos : Hoja {1}";
                    //Obtenemos la hoja de excel.
                    Microsoft.Office.Interop.Excel.Worksheet worksheet = WorkbookWrapper.ObjectCOM.Worksheets[1];

                    // Writes the document header and column titles. It returns the first data row
                    // and the current row, and both depend on how many header rows filterReport
                    // produces.
                    var (rowInitial, rowNow) = InsertAndReturnRowIterative(WorkbookWrapper.ObjectCOM, worksheet, filterReport, bodyFirstRow);

                    worksheetPropertiesSales = new()
                    { new()
                    { NumberSheet = 1,
                        Worksheet = worksheet,
                        RowInitialValues = rowInitial,
                        RowIteration = rowNow }
                    };

                    //1,000,000 Limite de lineas por hoja de excel, 1 de la fila inicial, y 2 líneas utilizadas por el total. P.D si no requiere el total, no debe restar 2 líneas
                    int limitElementInSheet = (1_000_000 - rowInitial) + 1 - (totalRequire ? 2 : 0);

                    // The parallel stage only builds and expands the movements. The OrderBy/ThenBy
                    // chain gives the rows a fixed order whatever thread produced them. Each
                    // movement becomes one HeaderValue per column in columnsInfo, and
                    // SplitInSegments cuts the result into blocks sized by limitElementInSheet.
                    // Each block feeds one worksheet.
                    var querySplit = movements.AsParallel().WithCancellation(cancellationToken).WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor()).Select(movement =>
                    // Crear una nueva instancia de MovementDetail para cada movimiento y componente. Esto es necesario para evitar problemas de concurrencia.
                    new MovementDetail(movement.DocumentHeader, movement.Item, movement.WarehouseMovement)).
                    GroupBy(x => x.NumberPartidaDocument).
                    SelectMany(MovementDetail.SingularMovementProcess).
                    OrderBy(x => x.KeyContextGroupLine).
                    ThenBy(x => x.IdDocumentoComercial).
                    ThenBy(x => x.IdClaveProdServicioSAT).
                    ThenBy(x => x.DocCommercialItemDateTime).
                    ThenBy(x => x.Id4ID5ClaveUnidadSAT).
                    SelectMany((movement) => columnsInfo.Select(col => new HeaderValue<MovementDetail, (int, object)>((movement.CveDocto, col.Title), col.ExtractorValue(movement), movement))).
                    AsEnumerable().SplitInSegments(limitElementInSheet);

                    // Sheet 1 already exists with its titles, so only later segments add a new
                    // sheet after the last one.
                    int numberSheet = 1;
                    foreach (var query in querySplit)
                    {
                        WorksheetPropertiesSalesDetailed worksheetPropertiesSale;

                        if (numberSheet > 1)
                        {
                            ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {1} / 3 Insertando títulos : Hoja {numberSheet}";
                            worksheetPropertiesSale = new()
                            {
                                NumberSheet = numberSheet,
                                Worksheet = WorkbookWrapper.ObjectCOM.Worksheets.Add(After: WorkbookWrapper.ObjectCOM.Sheets[WorkbookWrapper.ObjectCOM.Sheets.Count])
                            };
                            (worksheetPropertiesSale.RowInitialValues, worksheetPropertiesSale.RowIteration) = InsertAndReturnRowIterative(WorkbookWrapper.ObjectCOM, worksheetPropertiesSale.Worksheet, filterReport, bodyFirstRow);
                            //Si se tiene más de una hoja en Excel, agregamos un elemento extra a la lista global
                            worksheetPropertiesSales.Add(worksheetPropertiesSale);
                        }
                        else
                        {
                            // Reuses the entry created for sheet 1 above.
                            worksheetPropertiesSale = worksheetPropertiesSales[0];
                        }

                        ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {2} / 3 Procesando valores : Hoja {numberSheet}";
                        // Turns the segment into a rectangular object matrix, the shape
                        // Range.Value accepts.
                        object[,] pairsData = query.Select(x => x.Select(y => (object)y.Value)).ToMatrix();

                        ProgressBarContext.DescriptionLabelProgress = $"Proceso de hoja {3} / 3 Insertando valores : Hoja {numberSheet}";
                        //Las columnas proporcionadas por excel se registran desde A hasta ZZ, si consideramos que existe la fila 1, esta sera usada por el título del documento, por ello la fila inicial será 2
                        using (ComWrapper<Microsoft.Office.Interop.Excel.Range> insertValuesRange =
                            new(worksheetPropertiesSale.Worksheet.Range[$"A{worksheetPropertiesSale.RowInitialValues}:" + $"{UtilitiesForExcel.GetExcelColumnName(pairsData.GetLength(1))}{worksheetPropertiesSale.RowInitialValues + pairsData.GetLength(0) - 1}", Type.Missing]))
                        {
                            // A single assignment of the whole 2-D array writes the block in one
                            // COM call instead of one call per cell. The range size is taken from
                            // pairsData, so rows and columns always match the array.
                            insertValuesRange.ObjectCOM.Value = pairsData;
                            UtilitiesForExcel.RangeLineBorder(insertValuesRange.ObjectCOM);
                        }

                        //Insertar el total
                        worksheetPropertiesSale.RowIteration += pairsData.GetLength(0);
                        if (totalRequire == true)
                        {
                            // After the increment, RowIteration is the first row below the data.
                            // The totals therefore sum RowInitialValues through RowIteration - 1
                            // and are written on RowIteration.
                            object[] totals = GenerateTotalBar(worksheetPropertiesSale.RowInitialValues, worksheetPropertiesSale.RowIteration - 1, columnsInfo, indexBarTotalOffSet, "Total", "1", 1u).ToArray();
                            using (ComWrapper<Microsoft.Office.Interop.Excel.Range> rangeTotal =
                                new(worksheetPropertiesSale.Worksheet.Range[$"A{worksheetPropertiesSale.RowIteration}:" +
                                    $"{UtilitiesForExcel.GetExcelColumnName(totals.Length)}{worksheetPropertiesSale.RowIteration}", Type.Missing]))
                            {
                                // The totals array starts at column A. The offset applied in
                                // GenerateTotalBar places the label and the sums under the right
                                // columns.
                                rangeTotal.ObjectCOM.Value = totals;
                            }

                            //Resaltar la lista del total
                            foreach (string rangeStyle in GetRangesInStringForStyleTotalBar(uniqueConsecutiveIndexesOfColumnsThatRequireTotals, worksheetPropertiesSale.RowIteration))
                            {
                                using ComWrapper<Microsoft.Office.Interop.Excel.Range> rangeTotalStyle = new(worksheetPropertiesSale.Worksheet.Range[rangeStyle, Type.Missing]);

                                // Bold and a border are applied only to the consecutive blocks of
                                // total columns, not to the whole row.
                                UtilitiesForExcel.RangeFontBold(rangeTotalStyle.ObjectCOM);
                                UtilitiesForExcel.RangeLineBorder(rangeTotalStyle.ObjectCOM);
                            }
                        }

                        numberSheet++;
                    }

                    // Switches to a determinate bar for the styling loop, which reports exact
                    // steps.
                    ProgressBarContext.ValueProgress = 0;
                    ProgressBarContext.DescriptionLabelProgress = "Proceso General 4 / 6 Aplicando formatos y estilos";
                    ProgressBarContext.IsIndeterminate = false;

                    int numberCall = 1;
                    // Progress budget per sheet: one step per column style plus 6 more for the
                    // autofit, first-column width and final filter passes. numberCall keeps
                    // counting across all three loops.
                    int numberTotalCall = worksheetPropertiesSales.Count * (stylesColumns.Count + 6);
                    //Iterar en cada objeto excel (worksheets)
                    foreach (var worksheetPropertiesSale in worksheetPropertiesSales)
                    {
                        try
                        {
                            //Aplicar estilos especificos
                            foreach (var appStyle in stylesColumns)
                            {
                                //Aplicamos el estilos a la hoja de excel
                                string stringRange = GetStringRangeByRangesNumberCollection(appStyle.RangesConsecutiveNumber, worksheetPropertiesSale.RowInitialValues, worksheetPropertiesSale.RowIteration);
                                // Each style is applied to one range string built from the column
                                // blocks that share it, limited to this sheet's data rows.
                                using (ComWrapper<Microsoft.Office.Interop.Excel.Range> rangeStyleApp = new(worksheetPropertiesSale.Worksheet.Range[stringRange, Type.Missing]))
                                {
                                    appStyle.Action(rangeStyleApp.ObjectCOM);
                                }
                                ProgressBarContext.SetValueProgressNonConcurrent(numberCall++, numberTotalCall);
                            }
                            //Aplicamos autoFitColumns para poder saber el tamaño de las columnas a ajustar sin considerar el total.
                            UtilitiesForExcel.WorksheetAutoFitNoLineSplitRow(worksheetPropertiesSale.Worksheet, ProgressBarContext.SetValueProgressNonConcurrent, ref numberCall, numberTotalCall, worksheetPropertiesSale.RowInitialValues - 1);

                            //Ajustamos en la hoja actual de excel el ancho de la primera columna
                            worksheetPropertiesSale.Worksheet.Columns[1, Type.Missing].ColumnWidth = 1;
                            ProgressBarContext.SetValueProgressNonConcurrent(numberCall++, numberTotalCall);
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // The discard pass reports no steps, so the bar goes back to indeterminate.
                    ProgressBarContext.IsIndeterminate = true;

                    //Iterar en cada objeto excel (worksheets)
                    Dictionary<int, int> columnsDiscardedCount = new();
                    foreach (var worksheetPropertiesSale in worksheetPropertiesSales)
                    {
                        ProgressBarContext.DescriptionLabelProgress = $"Proceso General 5 / 6 Descartando columnas no requeridas : Hoja {worksheetPropertiesSale.NumberSheet} de {worksheetPropertiesSales.Count}";
                        //Obtenemos la lista de columnas a remover o descartar.
                        List<int> columnsIndexToRemove = [];
                        // Excel column number, 1-based, kept in step with the 0-based index i.
                        int numberColumn = 1;
                        for (int i = 0; i < columnsInfo.Length; i++, numberColumn++)
                        {
                            // The "Lote / Característica" group is only dropped when both lots and
                            // characteristics are absent. It is checked before the "Lotes" branch,
                            // so that branch never sees this group.
                            if (columnsInfo[i].KeyContextGroup == "Lote / Característica" && worksheetPropertiesSale.RequireCharacteristic == false && worksheetPropertiesSale.RequireLotes == false)
                            {
                                // Si no hay items que tengan Lote ni Caracteristica, quitar informacion relacionada a lotes y caracteristicas
                                columnsIndexToRemove.Add(numberColumn);
                            }
                            else if (columnsInfo[i].KeyContextGroup == "Pedimentos" && worksheetPropertiesSale.RequirePedimentos == false)
                            {
                                columnsIndexToRemove.Add(numberColumn);
                            }
                            else if (columnsInfo[i].KeyContextGroup == "Series" && worksheetPropertiesSale.RequireSeries == false)
                            {
                                // Si no hay items que tengan Serie
                                columnsIndexToRemove.Add(numberColumn);
                            }
                            else if (columnsInfo[i].KeyContextGroup == "Lotes" && worksheetPropertiesSale.RequireLotes == false)
                            {
                                // Si no hay items que tengan Lote
                                columnsIndexToRemove.Add(numberColumn);
                            }
                        }

                        //Descartamos las columnas.
                        foreach (var columnIndex in columnsIndexToRemove.OrderByDescending(x => x))
                        {
                            //Por descarte nos movemos de derecha a izquierda, porque si eliminamos una columna tambien cambiaremos las referencias de las columnas siguientes.
                            string beforeColumn = UtilitiesForExcel.GetExcelColumnName(columnIndex - 1);
                            string thisColumn = UtilitiesForExcel.GetExcelColumnName(columnIndex);

                            // Row-1 cell of the column to the left. It is deleted together with
                            // the data span in a single multi-area Delete.
                            string cellBeforeColumn = $"{beforeColumn}1";
                            // The data span runs from the title row (RowInitialValues - 1) down to
                            // RowIteration, so titles, values and the total row go together.
                            string rangeToDelete = $"{thisColumn}{worksheetPropertiesSale.RowInitialValues - 1}:{thisColumn}{worksheetPropertiesSale.RowIteration}";

                            using ComWrapper<Microsoft.Office.Interop.Excel.Range> rangeForDelete = new(worksheetPropertiesSale.Worksheet.Range[$"{cellBeforeColumn},{rangeToDelete}", Type.Missing]);
                            // Shifting left moves every column to the right of this one down by
                            // one index. That is why the indexes are taken in descending order.
                            rangeForDelete.ObjectCOM.Delete(Microsoft.Office.Interop.Excel.XlDeleteShiftDirection.xlShiftToLeft);
                        }

                        // Actualizamos el total de elementos descartados.
                        columnsDiscardedCount[worksheetPropertiesSale.NumberSheet] = columnsIndexToRemove.Count;
                    }

                    /* Aplicar auto-filtro y autoajuste al resto de columnas en las hojas de Excel */
                    foreach (var worksheetPropertiesSale in worksheetPropertiesSales)
                    {
                        int rowTitles = worksheetPropertiesSale.RowInitialValues - 1;
                        // Column count after the deletions, so the filter covers only the columns
                        // still present.
                        string rangeTitles = $"A{rowTitles}:{UtilitiesForExcel.GetExcelColumnName(columnsInfo.Length - columnsDiscardedCount[worksheetPropertiesSale.NumberSheet])}{rowTitles}";

                        using (ComWrapper<Microsoft.Office.Interop.Excel.Range> filterAutoRange = new(worksheetPropertiesSale.Worksheet.Range[rangeTitles, Type.Missing]))
                        {
                            // Puts the AutoFilter drop-downs on the title row only.
                            filterAutoRange.ObjectCOM.AutoFilter(1, Type.Missing, Microsoft.Office.Interop.Excel.XlAutoFilterOperator.xlAnd, Type.Missing, true);
                        }

                        // Final widths are measured after the deletions, so they match the
                        // remaining columns.
                        worksheetPropertiesSale.Worksheet.Columns.AutoFit();
                        // Column 1 is narrowed again after Columns.AutoFit, which would otherwise
                        // widen it.
                        worksheetPropertiesSale.Worksheet.Columns[1, Type.Missing].ColumnWidth = 1;
                        // Widens the remaining columns after AutoFit. The count excludes the
                        // discarded columns.
                        UtilitiesForExcel.IncrementColumnWidth(worksheetPropertiesSale.Worksheet, columnsInfo.Length - columnsDiscardedCount[worksheetPropertiesSale.NumberSheet], 2, 1);
                        ProgressBarContext.SetValueProgressNonConcurrent(numberCall++, numberTotalCall);
                    }



                    ProgressBarContext.DescriptionLabelProgress = $"Proceso General 6 / 6 Guardando";
                    ProgressBarContext.IsIndeterminate = true;
                }
                catch (Exception ex)
                {
                    // Nothing awaits this task, so the failure is shown here.
                    WinTeam?.MessageBoxShowSTAOwner($"Se ha producido un error: \n{ex.Message}", "Reporte de ventas", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    // In the finally block, the workbook is saved and Excel is quit even when the
                    // query, the writing or the cancellation throws. This keeps the Excel process
                    // from staying open.
                    UtilitiesForExcel.SaveWorkbookAndQuitApplication(applicationWrapper.ObjectCOM, WorkbookWrapper.ObjectCOM, filename);
                    // The null check covers a failure before the list is built. Each worksheet COM
                    // reference is released after Excel quits.
                    worksheetPropertiesSales?.ForEach(x => Marshal.ReleaseComObject(x.Worksheet));
                    ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                    ProgressBarContext.IsIndeterminate = false;
                    ProgressBarContext.DescriptionLabelProgress = string.Empty;
                    ProgressBarContext.ValueProgress = 0;
                }

                // The task result is true on success. A failure inside the try is shown to the user
                // and returns false.
                return true;
            }, cancellationTokenSource.Token);
        }
    }
}
