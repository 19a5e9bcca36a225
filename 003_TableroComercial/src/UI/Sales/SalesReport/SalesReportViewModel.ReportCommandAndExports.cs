/*
 * Builds the sales report the user asks for and writes it to an Excel workbook.
 * ExecuteReportCommand runs first on the UI side: it cancels any earlier run, validates the date
 * and code ranges, and copies the screen's choices into local variables and a FilterReport. It
 * then asks for a target file and hands off to exactly one of GenerateExportsTable,
 * GenerateExportsSummarized or GenerateExportsDetailed. Each of these loads data through
 * ExportSalesReportController on a worker task and writes the file through EPPlusExportModel. The
 * helpers further down map extra movement fields, add up sales values and turn 1-based column
 * indexes into Excel range text for totals and styles.
 */
using TelneLin;
using Microsoft.Win32;
using OfficeOpenXml;
using Tablero_Comercial.Controllers;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Commands;
using Tablero_Comercial.Domain.Enums;
using static Tablero_Comercial.Domain.Enums.StructureEnumerables;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Structure.EntitySalesReport;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;
using Tablero_Comercial.UI.Components.SearchAproximation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static Tablero_Comercial.UI.Sales.SalesReport.SalesReportViewModel;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Sales.SalesReport;

internal partial class SalesReportViewModel : DocumentViewModelBase
{
    /* 
     * Hay warning, pero no hay suficiente riesgo para bloquear la interfaz gráfica
     */
    private async void ExecuteReportCommand(object obj)
    {
        // Every exit, including the early returns below, goes through the finally block, which
        // resets the progress UI, the cursor and IsExecutingReport.
        try
        {
            //variable para filtro
            FilterReport? filterReport = null;

            //Formas de reporte
            var mode = string.Empty;

            // These locals are snapshots of view-model state taken inside the dispatcher call, so
            // the export tasks later read fixed values and not properties the user may change
            // while the report runs.
            bool isChecked_Form_Summarized = false;
            bool isChecked_Form_Detailed = false;
            bool isCheckedGroupedTable = false;
            bool isCheckedClaAgent = false;
            bool isCheckedClaCustomer = false;
            bool isCheckedClaProduct = false;

            // Both of these stay false unless the second dispatcher block runs; on an early return
            // they are never read.
            bool isEnabledAproxSearchAgent = false;
            bool isEnabledAproxSearchCustomer = false;

            // These stay null until the second dispatcher block fills them with clones of the
            // checked extra-column items.
            List<SelectItem>? listOfDocumentPlus = null;
            List<SelectItem>? listOfMovementPlus = null;


            //actualiza los controles directamente en la UI
            Application.Current.Dispatcher.Invoke(() =>
            {
                // IsExecutingReport is set before validation so the command shows as busy for the
                // whole run; the finally block sets it back to false.
                IsExecutingReport = true;
                // Cancelling the shared token stops any export still running from an earlier call
                // before a new token is created further down.
                CancelTokenGlobal?.Cancel();
            });

            // The three search boxes are settled before validation, so the range checks below read
            // codes that ValidateOrReplaceWithValidElement has already accepted or replaced.
            await SearchAproxProductContext.ValidateOrReplaceWithValidElement();
            await SearchAproxCustomerContext.ValidateOrReplaceWithValidElement();
            await SearchAproxAgentContext.ValidateOrReplaceWithValidElement();



            // The checks short-circuit in order: dates first, then products, customers and agents,
            // so only the first failing range is evaluated.
            if (!IsValidRangeDate(InitialDate, FinalDate)
                || !IsValidRangeCode(SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, "Productos")
                || !IsValidRangeCode(SearchAproxCustomerContext.SearchSelectInitial.Code, SearchAproxCustomerContext.SearchSelectFinal.Code, "Clientes")
                || !IsValidRangeCode(SearchAproxAgentContext.SearchSelectInitial.Code, SearchAproxAgentContext.SearchSelectFinal.Code, "Agentes"))
            {
                // Returning here still runs finally, which resets the UI and may close the window
                // when RequireCloseAfterProcess is set.
                return;
            }

            //actualiza los controles directamente en la UI
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The new token source replaces the one cancelled above; the token it gives out is
                // passed to whichever export runs.
                CancelTokenGlobal = new CancellationTokenSource();

                IsCancelVisibility = Visibility.Visible;

                //Obtener los filtros de forma
                isChecked_Form_Summarized = IsChecked_Form_Summarized;
                // Detailed is read here, but in the choices below the grouped table wins over
                // summarized, and summarized wins over detailed.
                isChecked_Form_Detailed = IsChecked_Form_Detailed;
                isCheckedGroupedTable = IsCheckedGroupedTable;

                //Obtener datos requeridos está dentro de la tarea
                //para evitar problemas de conexión
                listOfDocumentPlus = _listOfDocumentPlus
                .Where(x => x.IsChecked)
                .Select(x => (SelectItem)x.Clone())
                .ToList();

                // Items are cloned, so the export works on copies and later checking or unchecking
                // in the UI does not change the lists it holds.
                listOfMovementPlus = _listOfMovementPlus
                .Where(x => x.IsChecked)
                .Select(x => (SelectItem)x.Clone())
                .ToList();

                //formas de modo
                if (isCheckedGroupedTable)
                {
                    // The mode text goes only into the suggested file name; if no matching
                    // grouping is checked it stays empty and the name contains two adjacent
                    // underscores.
                    mode = "Tabla";
                }
                else if (isChecked_Form_Summarized)
                {
                    // Within a form the grouping checks are tried in the order product, customer,
                    // agent; for example, summarized with customer checked gives
                    // "Resumido_Cliente".
                    if (IsChecked_Grouped_Product)
                        mode = "Resumido_Producto";
                    else if (IsChecked_Grouped_Customer)
                        mode = "Resumido_Cliente";
                    else if (IsChecked_Grouped_Agent)
                        mode = "Resumido_Agente";
                }
                else if (isChecked_Form_Detailed)
                {
                    if (IsChecked_Grouped_Product)
                        mode = "Detallado_Producto";
                    else if (IsChecked_Grouped_Customer)
                        mode = "Detallado_Cliente";
                    else if (IsChecked_Grouped_Agent)
                        mode = "Detallado_Agente";
                }

                //intento de código apra que no pide especificar filtro de producto obligatorio
                filterReport = new FilterReport()
                {
                    IsFilterRangeByProduct = true,
                    IsFilterRangeByAgent = IsEnabledAproxSearchAgent,
                    IsFilterRangeByCustomer = IsEnabledAproxSearchCustomer,
                    InitialCode = SearchAproxProductContext.SearchSelectInitial.Code,
                    FinalCode = SearchAproxProductContext.SearchSelectFinal.Code,
                    InitialCodeCustumerProvider = SearchAproxCustomerContext.SearchSelectInitial.Code,
                    FinalCodeCustumerProvider = SearchAproxCustomerContext.SearchSelectFinal.Code,
                    InitialCodeAgent = SearchAproxAgentContext.SearchSelectInitial.Code,
                    FinalCodeAgent = SearchAproxAgentContext.SearchSelectFinal.Code,
                    InitialDate = InitialDate,
                    FinalDate = FinalDate,
                    ClassificationProduct = Classification.ConvertToListArrayFromArrayClassfier(ClassificationProduct.ArrayOfClassifier, addEmptyString: true),
                    ClassificationCustumer = Classification.ConvertToListArrayFromArrayClassfier(ClassificationCustomer.ArrayOfClassifier, addEmptyString: true),
                    ClassificationAgent = Classification.ConvertToListArrayFromArrayClassfier(ClassificationAgent.ArrayOfClassifier, addEmptyString: true),
                    TypeReportValue = TypeReport.DocumentSell,
                    IdConceptDocument = string.Join(",", ConceptArrayContentViewModel.SelectMany(x => x.SelectList).Select(item => item.Id))
                };

                // GroupDocument is chosen in the order product, customer, agent, table, so a
                // checked product grouping takes precedence over the table flag here even though
                // mode puts the table first; if none is checked GroupDocument is left unset.
                if (IsChecked_Grouped_Product)
                    filterReport.GroupDocument = TypeGroupDocument.ByProduct;
                else if (IsChecked_Grouped_Customer)
                    filterReport.GroupDocument = TypeGroupDocument.ByCustumer;
                else if (IsChecked_Grouped_Agent)
                    filterReport.GroupDocument = TypeGroupDocument.ByAgent;
                else if (IsCheckedGroupedTable)
                    filterReport.GroupDocument = TypeGroupDocument.NonAgrupedbyAlterFormTable;


                // These flags are copied only to be passed on to GenerateExportsTable.
                isCheckedClaAgent = IsCheckedClaAgent;
                isCheckedClaCustomer = IsCheckedClaCustomer;
                isCheckedClaProduct = IsCheckedClaProduct;
                isEnabledAproxSearchAgent = IsEnabledAproxSearchAgent;
                isEnabledAproxSearchCustomer = IsEnabledAproxSearchCustomer;
            });


            // The folder is the configured company route plus a fixed subfolder and is created on
            // first use, so the save dialog always opens in an existing directory.
            var exportsDir = Properties.Settings.Default.CompanyRoute + @"\Reportes Tablero";

            if (!Directory.Exists(exportsDir))
            {
                Directory.CreateDirectory(exportsDir);
            }

            // The suggested name joins the mode, both report dates in dd-MM-yyyy and the current
            // time down to seconds, so two runs a second or more apart get different default
            // names.
            SaveFileDialog dialogSave = new SaveFileDialog
            {
                InitialDirectory = exportsDir,
                DefaultExt = ".xlsx",
                Filter = "Libro de Excel (.xlsx)|*.xlsx",
                FileName = $"ReporteVentas_{mode}_{InitialDate:dd-MM-yyyy}_al_{FinalDate:dd-MM-yyyy}_Generado_{DateTime.Now:dd-MM-yyyy-HH-mm-ss}"
            };

            // ShowDialog returns a nullable bool; comparing with true treats both a cancelled
            // dialog and null as "do nothing".
            if (dialogSave.ShowDialog(WinTeam) == true)
            {
                // An existing file is deleted first so the export creates a new workbook rather
                // than opening the old one.
                if (File.Exists(dialogSave.FileName))
                {
                    // When ArchivoAbierto reports the file as open, the run stops with a warning
                    // and the file is left as it is.
                    if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                    {
                        WinTeam?.MessageBoxShowSTAOwner("No se puede generar exportación, el archivo se encuentra abierto y no puede ser remplazado", "Reporte de ventas", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    File.Delete(dialogSave.FileName);
                }

                //Bloquear el mouse
                Mouse.OverrideCursor = Cursors.Wait;

                // isSuccess stays false if none of the three form flags is set, and then no
                // confirmation is shown.
                var isSuccess = false;

                // Only one export runs, chosen in the same order as mode: table, then summarized,
                // then detailed.
                if (isCheckedGroupedTable)
                {
                    isSuccess = await GenerateExportsTable(dialogSave.FileName, filterReport!, CancelTokenGlobal!.Token, listOfDocumentPlus, listOfMovementPlus, isCheckedClaAgent, isCheckedClaCustomer, isCheckedClaProduct, isEnabledAproxSearchAgent, isEnabledAproxSearchCustomer);
                }
                else if (isChecked_Form_Summarized)
                {
                    isSuccess = await GenerateExportsSummarized(dialogSave.FileName, filterReport!, CancelTokenGlobal!.Token);
                }
                else if (isChecked_Form_Detailed)
                {
                    isSuccess = await GenerateExportsDetailed(dialogSave.FileName, filterReport!, CancelTokenGlobal!.Token, listOfDocumentPlus, listOfMovementPlus);
                }


                //si hubo exito en el proceso
                if (isSuccess)
                {
                    //Liberar el mouse
                    Mouse.OverrideCursor = null;
                    //modifica propiedades que actualizan casi de forma sincrona la UI
                    ProgressBarContext.IsIndeterminate = true;
                    // The bar is switched to indeterminate with a waiting label while the message
                    // box is open; finally clears both afterwards.
                    ProgressBarContext.DescriptionLabelProgress = "Esperando confirmación";

                    // WinTeam may be null, in which case the result is null and the file is not
                    // opened.
                    var confirmacionAbrirArchivo = WinTeam?.MessageBoxShowSTAOwner("¿Deseas abrir el archivo?", "Reporte de ventas", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (confirmacionAbrirArchivo == MessageBoxResult.Yes)
                    {
                        // The saved path is passed straight to Process.Start so the file opens in
                        // whatever program the system uses for it.
                        System.Diagnostics.Process.Start(dialogSave.FileName);
                    }
                }
            }
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation through the token, including a task that was cancelled before it
            // started, ends here as a warning and is not logged.
            WinTeam?.MessageBoxShowSTAOwner($"Se ha realizado una cancelación: \n{ex.Message}", "Reporte de ventas", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        catch (Exception ex)
        {
            // Any other failure is logged with the current user id and the full exception text
            // before the user sees the message.
            Configuracion.GuardarError($"CaughtExceptionWhenUsedBy:[{RuntimeEnvironment.IdUser}] Exception:[{ex}]");
            WinTeam?.MessageBoxShowSTAOwner($"Se ha producido un error: \n{ex.Message}", "Reporte de ventas", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // The cursor is cleared again here because an exception can skip the reset made after
            // a successful export.
            Mouse.OverrideCursor = null;

            IsCancelVisibility = Visibility.Collapsed;
            ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
            ProgressBarContext.IsIndeterminate = false;
            ProgressBarContext.DescriptionLabelProgress = string.Empty;
            ProgressBarContext.ValueProgress = 0;
            IsExecutingReport = false;

            // This makes WPF query CanExecute again, so commands that depend on IsExecutingReport
            // update now that it is false.
            CommandManager.InvalidateRequerySuggested();

            // The window is closed after any outcome when this flag is set, whether the export
            // succeeded, failed, was cancelled or never started.
            if (RequireCloseAfterProcess)
                WinTeam?.Close();
        }//fin finally

    }

    /// <summary>
    /// Runs the summarized export on a worker task: it loads grouped summary data and writes it
    /// with GenerateFromListProgresiveSegmentSalesResum; the result is true only if both steps
    /// finish without throwing.
    /// </summary>
    private Task<bool> GenerateExportsSummarized(string filename, FilterReport filterReport, CancellationToken cancellationToken)
    {
        // Passing the token to Task.Run means a token that is already cancelled makes the returned
        // task cancelled without the body running.
        return Task.Run(async () =>
        {
            bool isSuccess;

            //único lugar por ahora
            ViewModelsLocator viewModelsLocator = App.Current.Resources["ViewModelsLocator"] as ViewModelsLocator;

            // The data load runs inside ExecuteFuncAsyncWithMessageWaitAsync with the locator's
            // message-wait view model, which carries the waiting text given here.
            var ListProgresiveSegmentSalesResum = await ExecuteCommand.ExecuteFuncAsyncWithMessageWaitAsync(
                    function: () =>
                    {
                        // GroupDocument.Value needs the caller to have set a grouping; with no
                        // grouping it is null and reading Value throws.
                        return new ExportSalesReportController(filterReport)
                        .ExecuteAndReturnReadyToMapper_ListReportResum(filterReport.GroupDocument.Value, cancellationToken);
                    },
                    messageWait: "Cargando el detalle del reporte no agrupado",
                    messageWaitViewModel: viewModelsLocator.MessageWaitContext);


            //manejo de acceso de datos, en una entidad para descarte
            using var modelEpplus = new EPPlusExportModel(filename);
            // Customer and agent flags come from filterReport, while IsProduct reads the live
            // view-model property from this worker thread.
            modelEpplus.GenerateFromListProgresiveSegmentSalesResum(ListProgresiveSegmentSalesResum,
                new ExportSettingsForSalesReport() {
                    IsVE73 = false,
                    IsCoEd = false,
                    IsCustomer = filterReport.GroupDocument == TypeGroupDocument.ByCustumer,
                    IsAgent = filterReport.GroupDocument == TypeGroupDocument.ByAgent,
                    IsProduct = IsChecked_Grouped_Product
                },
                progress: ProgressBarContext.Progress,
                cancellationToken: cancellationToken);

            // Reached only when loading and writing did not throw; the using declaration disposes
            // the export model when the lambda returns.
            isSuccess = true;

            return isSuccess;
        }, cancellationToken);
    }

    /// <summary>
    /// Runs the detailed export on a worker task: it loads movement details with the filter and
    /// passes the checked extra document and movement columns to
    /// GenerateFromProgresiveSalesContextWithMovements.
    /// </summary>
    private Task<bool> GenerateExportsDetailed(string filename, FilterReport filterReport, CancellationToken cancellationToken, List<SelectItem>? listOfDocumentPlusChecked, List<SelectItem>? listOfMovementPlusChecked)
    {
        return Task.Run(async () =>
        {
            bool isSuccess;

            //único lugar por ahora
            ViewModelsLocator viewModelsLocator = App.Current.Resources["ViewModelsLocator"] as ViewModelsLocator;

            // Unlike the summarized path, the controller is created without the filter and gets it
            // as an argument together with the token.
            var listOfProgresiveSegmentSales = await ExecuteCommand.ExecuteFuncAsyncWithMessageWaitAsync(
                function: ()=> new ExportSalesReportController().ExecuteAndReturnReadyToMapper_ListReportDetailMovements(filterReport, cancellationToken),
                messageWait: "Cargando el detalle del reporte extenso",
                messageWaitViewModel: viewModelsLocator.MessageWaitContext);


            //manejo de acceso de datos, en una entidad para descarte
            using var modelEpplus = new EPPlusExportModel(filename);
            // The two checked lists decide which extra columns appear; the ids they hold are the
            // ones handled by the two Mapper methods below.
            modelEpplus.GenerateFromProgresiveSalesContextWithMovements(listOfProgresiveSegmentSales,
                new ExportSettingsForSalesReport() {
                    IsVE73 = false,
                    IsCoEd = false,
                    IsCustomer = filterReport.GroupDocument == TypeGroupDocument.ByCustumer,
                    IsAgent = filterReport.GroupDocument == TypeGroupDocument.ByAgent,
                    IsProduct = IsChecked_Grouped_Product
                },
                listOfDocumentPlusChecked: listOfDocumentPlusChecked,
                listOfMovementPlusChecked: listOfMovementPlusChecked,
                progress: ProgressBarContext.Progress,
                cancellationToken: cancellationToken);

            isSuccess = true;

            return isSuccess;
        }, cancellationToken);
    }

    /// <summary>
    /// Builds the table export as a workbook of two sheets, "Detalle_Movimientos" with the movement
    /// rows and "Parámetros" with the filter values, and returns true once both sheets have been
    /// added without an exception.
    /// </summary>
    private Task<bool> GenerateExportsTable(string filename, FilterReport filterReport, CancellationToken cancellationToken, List<SelectItem>? listDocumentPlusChecked, List<SelectItem>? listMovementPlusChecked, bool requireClaAgent, bool requireClaCustomer, bool requireClaProduct, bool isEnabledSAAgent, bool isEnabledSACustomer)
    {
        // The token both guards the start of the task and is given to the controller call that
        // loads the movements.
        return Task.Run(async () =>
        {
            bool isSuccess;

            //único lugar por ahora
            ViewModelsLocator viewModelsLocator = App.Current.Resources["ViewModelsLocator"] as ViewModelsLocator;

            //Obtener la información
            var listOfProgresiveSegmentSales = await ExecuteCommand.ExecuteFuncAsyncWithMessageWaitAsync(
                function: () => new ExportSalesReportController().ExecuteAndReturnReadyToMapper_ListTableMovements(filterReport, cancellationToken),
                messageWait: "Cargando el detalle del reporte en forma de tabla",
                messageWaitViewModel: viewModelsLocator.MessageWaitContext);
 

            //manejo de acceso de datos, en una entidad para descarte
            using var modelEpplus = new EPPlusExportModel(filename);

            //BEGIN Agregar las hojas
            modelEpplus.AddPackagedWorkSheetFromQueueSheetQuery(
                    new FluentSheetRequest(workSheetName: "Detalle_Movimientos", filterReport)
                    .WithListProgresiveSalesContexts(
                        new EnumerableAlterMovements(
                            dateIterator: (dateInitial, dateFinal, times) => DateTime.Parse(string.Format("{0:yyyy-MM-dd}", filterReport.InitialDate)),
                            movementProvider: listOfProgresiveSegmentSales,
                            filterReport: filterReport),
                        progress: null)
                    .WithActionsOnThisSheetBeforeDataLoad(
                        (workSheet) =>
                        {
                            // Each action in this lambda runs on the sheet before its data is
                            // loaded, so data written later picks up these sheet-wide defaults.
                            workSheet.View.ShowGridLines = false;

                            //tamaño
                            workSheet.Cells.Style.Font.Size = 8;

                            //estilos de páginas
                            workSheet.Cells.Style.ShrinkToFit = true;
                            // Landscape orientation and shrink-to-fit are print settings; they
                            // change how the sheet prints, not the stored values.
                            workSheet.PrinterSettings.Orientation = eOrientation.Landscape;

                            //proteger la hoja actual
                            workSheet.Protection.IsProtected = true;
                            // The protection password is made from a fixed text plus the current
                            // millisecond and is not kept by this code.
                            workSheet.Protection.SetPassword(string.Format("UnaContraseña{0}", DateTime.Now.Millisecond));


                            //pie de página con numeros
                            workSheet.HeaderFooter.OddFooter.RightAlignedText =
                            string.Format("Página {0} de {1}",
                                ExcelFooterSerialMaker.FormatPageNumber,
                                ExcelHeaderFooter.Pages);


                            // The column list fetched here is what gives the 1-based indexes used
                            // for totals and for the style areas below.
                            var columnsOfThisWorkSheet = GetColumnsToExport();

                            // For example, if the second, third and fifth columns require totals
                            // this yields 2, 3 and 5.
                            var indexsColumnsHaveTotal = GetIndexsOfColumnsRequireTotal(columnsOfThisWorkSheet);

                            // The tag column is ColumnsNumberOfInitialGrouping minus one and is
                            // placed before the total indexes; this call throws if that tag index
                            // is 0.
                            var unifiedConsecutiveColumnsOfTotal = GetUnifiedConsecutiveIndexesOfColumnsThatRequireTotals(indexsColumnsHaveTotal, (uint)ColumnsNumberOfInitialGrouping - 1, true);

                            // ParseFunc turns the method group into a typed Func so it can be
                            // called with the header row, the two data rows and one range.
                            var rangeRowsStartFinalFromColumnNumberFunc = EnumerableExtensions.ParseFunc(RangesRowsStartFinalFromColumnNumber, null as Func<int, int, int, RangeConsecutiveNumber, IEnumerable<ExcelAddress>>);

                            // Each unified range becomes a separate AggregateArea call that
                            // applies UiCopyParentStyle to the addresses built for rows 10, 11 and
                            // 12.
                            foreach (var unifiedConsecutive in unifiedConsecutiveColumnsOfTotal)
                            {
                                workSheet.AggregateArea(new Dictionary<Action<ExcelRange>, IEnumerable<ExcelAddress>>()
                                    .SetItems(
                                        UiCopyParentStyle as Action<ExcelRange>,
                                        rangeRowsStartFinalFromColumnNumberFunc(10, 11, 12, unifiedConsecutive)
                                    ),
                                    positions: null);
                            }


                            //Se pone donde se delimita la cabecera, la primea fila datos y total del global
                            workSheet.Row(10).StyleName = "composeHeadersStyleName";

                            //Tiene en cuenta los segundos totales globales
                            workSheet.Row(11).StyleName = "dataStyleName";
                            // Row 10 holds the headers, and rows 11 and 12 hold the first data row
                            // and the global totals, matching the rows passed to the range
                            // function above.
                            workSheet.Row(12).StyleName = "dataStyleName";
                            //END Se pone donde se delimita la cabecera, la primea fila datos y total del global

                        }))
                .AddPackagedWorkSheetFromQueueSheetQuery(
                    new FluentSheetRequest(workSheetName: "Parámetros", filterReport)
                    .WithListProgresiveSalesContexts(
                        new EnumerableDynamicModelParameters(
                            dateIterator: (dateInitial, dateFinal, times) => DateTime.Parse(string.Format("{0:yyyy-MM-dd}", filterReport.FinalDate)),
                            validElements: new {
                                    Concepts = ConceptArrayContentViewModel.Length == 0 ? new[] { "Todos los conceptos" } : ConceptArrayContentViewModel.Select(conceptContext => conceptContext.SelectFilter.Description),
                                    Products_classifications = listMovementPlusChecked.Where(x => x.Id.In<double>(C1, C2, C3, C4, C5)).Select(x => x.Description),
                                    Movements_extended = listMovementPlusChecked.Where(x => x.Id.In<double>(1, 2, 3, 4, 5, 6)).Select(x => x.Description),
                                    Documents_extended = listDocumentPlusChecked.Where(x => x.Id.In<double>(1, 2, 3, 4, 5)).Select(x => x.Description),
                                    Document_types = filterReport.TypeDocumentToShow.GetEnumMembersWithDescriptions().Select(x => x.Description),
                                    Filtered_storages = filterReport.StoragesToShow.GetEnumMembersWithDescriptions().Select(x => x.Description)
                            }.AsyieldEnumerable()),
                        progress: null)
                    .WithActionsOnThisSheetBeforeDataLoad(
                        beforeData: (workSheet) =>
                        {
                            // The parameters sheet keeps grid lines and is renamed to the same
                            // name given in its FluentSheetRequest.
                            workSheet.View.ShowGridLines = true;
                            workSheet.Name = "Parámetros";

                            //proteger la hoja actual de fórmulas
                            workSheet.Protection.IsProtected = true;
                            // This sheet gets its own password built the same way, so the two
                            // sheets can end up with different passwords.
                            workSheet.Protection.SetPassword(string.Format("UnaContraseña{0}", DateTime.Now.Millisecond));


                            // These defaults cover the whole sheet; the row and cell styles set
                            // below override them for the header rows.
                            workSheet.Cells.Style.Font.Name = "Arial";
                            workSheet.Cells.Style.Font.Size = 8;
                            workSheet.Cells.Style.Font.Bold = false;

                            // Column 2 gets a fixed width of 20 and wraps its text, so long
                            // parameter lists grow in height and not in width.
                            workSheet.Column(2).Width = 20;
                            //para no desbordar la narrativa
                            workSheet.Column(2).Style.WrapText = true;

                            //cabeceras de columnas
                            workSheet.Rows(9, 44)
                            .SetCellsRangeStyle(
                                font: new Font
                                {
                                    Name = workSheet.Cells.Style.Font.Name,
                                    Bold = workSheet.Cells.Style.Font.Bold,
                                    Size = 10,
                                });

                            //estilos de totales
                            workSheet.SetContentAndStyleCells(
                                alignLeft: true,
                                styleLocation:
                                new ExcelHorizontalAlignment[]
                                {
                                new (0,ExcelHorizontalAlignment.General,"B9")
                                },
                                fill: false,
                                border: false,
                                font: new Font
                                {
                                    Color = ExcelColors.White,
                                    Bold = true,
                                    Name = workSheet.Cells.Style.Font.Name,
                                    Size = 9,
                                }
                                );

                            // The second SetContentAndStyleCells call fills and borders with the
                            // default header colour, passed as hex text without the leading '#'.
                            workSheet.SetContentAndStyleCells(
                                alignLeft: false,
                                styleLocation: null,
                                fill: true,
                                border: true,
                                font: new Font
                                {
                                    Color = ExcelColors.White
                                },
                                colorFilled: DefaultHeaderStyleColor.RGBtoHex().RemoveFirstHashInHex()
                                );


                            // Bold is switched off again for the whole sheet after the header
                            // styling has set it for some cells.
                            workSheet.Cells.Style.Font.Bold = false;

                        }));//END HOJA 2

            // True only if every sheet request above was added without throwing; the export model
            // is disposed when this lambda returns.
            isSuccess = true;

            return isSuccess;
        }, cancellationToken);
    }

    /// <summary>
    /// Yields one value for each checked document extra, in the order of the list, reading fields
    /// from the movement; ids 1 to 5 map to reference, observations and the three extra texts.
    /// </summary>
    private IEnumerable<object> MapperMovementWithListDocumentPlus(IEnumerable<SelectItem>? listDocumentPlusChecked, MovementDetail param)
    {
        // A null list yields an empty sequence, so callers get no extra columns rather than an
        // error.
        if (listDocumentPlusChecked is null)
        {
            yield break;
        }//end

        // As this is an iterator, a null movement throws only when enumeration starts, not when
        // the method is called.
        if (param is null)
            throw new ArgumentNullException(nameof(param), $"El movimiento no puede ser nulo {(MovementDetail)param!}");


        // Ids other than 1 to 5 match no case and add nothing, so the output can be shorter than
        // the list; for example ids 3, 9, 1 give ExtraTextDoc1 then ReferenceDoc.
        foreach (var documentPlus in listDocumentPlusChecked)
        {
            // Null fields become empty strings, so every matched id adds exactly one value and the
            // columns stay aligned.
            switch (documentPlus.Id)
            {
                case 1:
                    yield return param.ReferenceDoc ?? "";
                    break;
                case 2:
                    yield return param.ObservationsDoc ?? "";
                    break;
                case 3:
                    yield return param.ExtraTextDoc1 ?? "";
                    break;
                case 4:
                    yield return param.ExtraTextDoc2 ?? "";
                    break;
                case 5:
                    yield return param.ExtraTextDoc3 ?? "";
                    break;
            }//end switch
        }//end for

    }

    /// <summary>
    /// Same scheme as the document mapper, for movement extras: ids 1 to 6 map to warehouse,
    /// reference, observations and the three extra texts.
    /// </summary>
    private IEnumerable<object> MapperMovementWithListMovementsPlus(IEnumerable<SelectItem>? listMovementPlusChecked, MovementDetail param)
    {
        if (listMovementPlusChecked is null)
        {
            yield break;
        }//end

        // Thrown only when enumeration begins, because yield makes the whole body run lazily.
        if (param is null)
            throw new ArgumentNullException(nameof(param), $"El movimiento no puede ser nulo {(MovementDetail)param!}");


        foreach (var movementPlus in listMovementPlusChecked)
        {
            // Unknown ids produce no value and null fields produce "", so only ids 1 to 6 add a
            // column value.
            switch (movementPlus.Id)
            {
                case 1:
                    yield return param.WarehouseMov ?? "";
                    break;
                case 2:
                    yield return param.ReferenceMov ?? "";
                    break;
                case 3:
                    yield return param.ObservationsMov ?? "";
                    break;
                case 4:
                    yield return param.ExtraTextMov1 ?? "";
                    break;
                case 5:
                    yield return param.ExtraTextMov2 ?? "";
                    break;
                case 6:
                    yield return param.ExtraTextMov3 ?? "";
                    break;
            }//end switch
        }//end for

    }

    /// <summary>
    /// Reduces one group of movements to a header movement and the summed sales values for the
    /// group.
    /// </summary>
    private HeaderValue<MovementDetail, AccumulateValuesSales> AcumulateValuesSales(IGrouping<object, MovementDetail> groupMovementEntity)
    {
        // The header chosen is the movement with the lowest IdMovent; on a tie the earlier one
        // stays, since next replaces it only when strictly smaller.
        return groupMovementEntity.AggregateHeaderAndValue(
                 (max, next) => next.IdMovent < max.IdMovent ? next : max,
                 AccumulateValuesSales.GetSeedZero(),
                (AccumulateValuesSales accumulated, MovementDetail movement) =>
                {
                    // The accumulator starts from the zero seed and is changed in place and
                    // returned; for example movements with 2 and 3 units give AcuUnits 5.
                    accumulated.AcuUnits += movement.Units;
                    accumulated.AcuNet += movement.Net;
                    accumulated.AcuDiscount += movement.Discounts;
                    accumulated.AcuTax += movement.Taxe;
                    accumulated.AcuTotal += movement.Total;

                    return accumulated;
                });

    }

    /// <summary>
    /// Groups the columns' style actions by the method they point to and returns each action with
    /// the 1-based column indexes that use it, as consecutive ranges split into segments of at most
    /// MaxRangesByExcelRange.
    /// </summary>
    private List<(Action<Microsoft.Office.Interop.Excel.Range> action, List<RangeConsecutiveNumber> styleIndexSegment)> GetCombinedStyles(IEnumerable<ColumnInfoExportExcel> columns)
    {
        //indexCombinedStyle inició en 1 preservando de forma indirecta la etiqueta de índices
        int indexCombinedStyle = 1;

        // The whole query runs once, at ToList, so the index counter advances exactly once per
        // column within one call.
        return (from combinedStyle in
                    //deslaminamiento de una columna de estilos
                    from cols in
                        //proyección de columnas
                        (
                        from columnInfo in columns

                        select new
                        {
                            // The counter advances for every column before the Where filter, so
                            // columns without styles still use up an index and indexes keep
                            // matching column positions.
                            Index = indexCombinedStyle++,
                            HeaderStyle = columnInfo.ActionsOnColumn
                        }
                        )
                        //Comienza las restricciones de proyección
                        .Where(param => param.HeaderStyle != null && param.HeaderStyle.Count > 0)
                    from style in cols.HeaderStyle
                    select new
                    {
                        // Actions are grouped by declaring type name plus method name, so
                        // delegates to the same method on different instances count as one style.
                        cols.Index,
                        Action = style
                    }
                //produce secuencias de estilos que tienen un puntero desde el mismo sitio
                group combinedStyle by
               combinedStyle.Action.Method.ReflectedType.FullName
               + "." +
               combinedStyle
               .Action.Method.Name into gStyle
                let headerAndElements = gStyle.GetHeaderAndEnumerable()
                let referenceIndexStyleSplited = EnumerableExtensions.AnalysisOfConsecutiveNumberRanges(headerAndElements.Elements.Select(element => element.Index))
                from consecutiveSplit in referenceIndexStyleSplited.SplitInSegments(MaxRangesByExcelRange)
                select (headerAndElements.Header.Action, consecutiveSplit.ToList()))
                 .ToList();
    }

    /// <summary>
    /// Turns column ranges into an Excel address list over rows RowInitialValues to RowIteration,
    /// joined by commas.
    /// </summary>
    private string GetStringRangeByRangesNumberCollection(IEnumerable<RangeConsecutiveNumber> styleIndexSegmentsExcel, int RowInitialValues, int RowIteration)
    {
        //proyectar cada segmento para crear su cadena de rango correspondiente
        var ranges = styleIndexSegmentsExcel.Select(
            segment =>
            {
                // A single-column segment gives "B10:B20" when GetExcelColumnName returns B for 2
                // and the rows are 10 and 20; a segment 4 to 6 would give "D10:F20" with D and F
                // for 4 and 6.
                if (segment.Left == segment.Right)
                {//hay un sólo valor con estilos

                    //obtener la cadena como elemento de rangos iguales
                    var column = UtilitiesForExcel.GetExcelColumnName(segment.Left);

                    return $"{column}{RowInitialValues}:{column}{RowIteration}";
                }
                else
                {
                    return $"{UtilitiesForExcel.GetExcelColumnName(segment.Left)}{RowInitialValues}:{UtilitiesForExcel.GetExcelColumnName(segment.Right)}{RowIteration}";
                }
            });

        // With both segments in the example the result is "B10:B20,D10:F20"; an empty input gives
        // an empty string.
        return string.Join(",", ranges);//una columna o muchas columnas;

    }

    /// <summary>
    /// Yields the 1-based position of each column whose RequireTotal is set; a null list yields
    /// nothing.
    /// </summary>
    private IEnumerable<int> GetIndexsOfColumnsRequireTotal(IEnumerable<ColumnInfoExportExcel> columns)
    {
        if (columns is null)
        {
            yield break;
        }//end

        // The index starts at 1 and advances for every column, required or not, so positions match
        // Excel column numbers.
        int index = 1;//solo para (Hoja 1 - Hoja 3)

        foreach (var column in columns)
        {
            //cuando encuentra una columna que tiene que llevar total
            if (column.RequireTotal)
            {
                yield return index;
            }

            index++;
        }//


    }

    /// <summary>
    /// Joins the tag column index with the total-column indexes and returns them as consecutive
    /// ranges; the checks run as soon as the method is called, since it is not an iterator.
    /// </summary>
    private IEnumerable<RangeConsecutiveNumber> GetUnifiedConsecutiveIndexesOfColumnsThatRequireTotals(IEnumerable<int> indexsColumnsTotal, uint tagIndexTotal, bool includeTagIndex = true)
    {
        if (indexsColumnsTotal is null)
        {
            throw new ArgumentNullException(nameof(indexsColumnsTotal), "La colección de indices de totales es nula");
        }

        // A tag index of 0 is rejected only when it is to be included, since 1-based column
        // indexes start at 1.
        if (includeTagIndex && tagIndexTotal == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(tagIndexTotal), "El valor de la columna de etiqueta de total no puede ser 0 si va a ser incluida en el análisis");
        }

        // With the tag included it comes first; for example tag 3 and totals 2, 3, 5 pass the
        // sequence 3, 2, 3, 5 to the range analysis.
        return includeTagIndex ? EnumerableExtensions.AnalysisOfConsecutiveNumberRanges(EnumerableExtensions.IteratorParams((int)tagIndexTotal).Concat(indexsColumnsTotal)) : EnumerableExtensions.AnalysisOfConsecutiveNumberRanges(indexsColumnsTotal);
    }
}
