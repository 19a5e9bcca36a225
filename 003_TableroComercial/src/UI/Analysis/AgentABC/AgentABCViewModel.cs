/*
 * Drives the agent ABC analysis screen. The constructor picks which representations are offered:
 * sales amount always, and profit only with sales-utility access. It then starts loading the agent
 * classifiers and wires the calculate, export, classifier, help and selection commands. Each Can*
 * method gates its command and also rebuilds the disabled-button tooltip, listing every unmet
 * condition. Export is enabled only once _lastFilterAnalisisABC is set and DgvList has rows. It
 * then runs CreateExcel on a worker thread, which writes one worksheet per representation with
 * live formulas for relative share, cumulative share and the A/B/C class, saves and closes the
 * workbook, and releases every COM object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Input;
using System.Collections.Concurrent;

using Microsoft.Office.Interop.Excel;

using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Core;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Analysis.AgentABC.HelpAgentABC;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Domain.Utilities;

using Window = System.Windows.Window;
using Application = System.Windows.Application;
using Marshal = System.Runtime.InteropServices.Marshal;
using COMException = System.Runtime.InteropServices.COMException;

namespace Tablero_Comercial.UI.Analysis.AgentABC
{
    using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
    using static ViewModelBase;
    /// <summary>
    /// Agent flavour of the ABC report screen; the base class supplies the filters, the grid list,
    /// the progress bar and the calculate/export plumbing that these overrides plug into.
    /// </summary>
    internal class AgentABCViewModel : ABCReportsViewModelBase
    {
        #region Methods
        /// <summary>
        /// Fire-and-forget load of the agent classifiers: the constructor continues before it
        /// finishes, so commands that read ClassificationAgent stay disabled until the load has
        /// filled it and WPF re-queries CanExecute.
        /// </summary>
        private async void LoadInitialResourcesAsync() => await UseClassifiersContext.InitialicedClassificationAgent();
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the report entity, the button texts and the representation list before creating the
        /// commands, because CanCalculateCommand and CanExportCommand read ListOfRepresentation and
        /// ItemOfRepresentation.
        /// </summary>
        public AgentABCViewModel()
        {
            // Tells the shared ABC base that rows are grouped by agent.
            EntityFromABC = ByWay.Agent;
            CalculateCancelContext.ToolTipContentEnabled = "Consultara información a la base de datos y procesara en base a los filtros establecidos, si no se selecciona ningún clasificador no se filtra por este parámetro";
            // Export gets its own cancel token source, separate from the calculate button, so
            // cancelling one does not cancel the other.
            ExportCancelContext = new UI.Components.ActionCancelButtons.ActionCancelButtonsViewModel()
            {
                CancelGlobalTokenSource = new CancellationTokenSource(),
                LeyendButtonAction = "Exportar Agentes",
                LeyendButtonCancel = "Cancelar",
                ToolTipContentEnabled = "Exportara la información calculada a un libro de excel en todas las formas de representación disponibles, cada una en una hoja diferente"
            };
            // Users without sales-utility access only see the sales amount option, so CreateExcel
            // later builds a single sheet for them; with access they get two entries and therefore
            // two sheets.
            ListOfRepresentation = !Domain.RuntimeEnvironment.SalesUtilityAccess ?
                new List<Dashboard.SalesandTops.ItemComboEnum>
                {
                    new Dashboard.SalesandTops.ItemComboEnum { Id = 1, Description = "Importe de ventas", EnumItem = Domain.Enums.ABCPropertyValue.Net },
                } :
                new List<Dashboard.SalesandTops.ItemComboEnum>
                {
                    new Dashboard.SalesandTops.ItemComboEnum { Id = 1, Description = "Importe de ventas", EnumItem = ABCPropertyValue.Net},
                    new Dashboard.SalesandTops.ItemComboEnum { Id = 3, Description = "Utilidad", EnumItem = ABCPropertyValue.Utility},
                };

            // Started here rather than awaited, because a constructor cannot await.
            LoadInitialResourcesAsync();

            CalculateCancelContext.ActionCommand = new ViewModelCommand(ExecuteCalculateCommand, CanCalculateCommand);
            ClassifiersCommand = new ViewModelCommand(ExecuteClassifiersCommand, CanClassifiersCommand);
            ExportCancelContext.ActionCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);
            HelpCommand = new ViewModelCommand(ExecuteHelpCommand, CanHelpCommand);

            // Preselects the first option, so the representation check in CanCalculateCommand
            // passes without user action; it stays null only if the list were empty.
            ItemOfRepresentation = ListOfRepresentation?.FirstOrDefault();
            SelChangeCommand = new RelayCommand<Dashboard.SalesandTops.ItemComboEnum>(ExecuteSelChangeCommand, CanSelChangeCommand);
        }
        #endregion

        #region Methods Commands
        /// <summary>
        /// Help has no preconditions and is always available.
        /// </summary>
        protected override bool CanHelpCommand(object obj) => true;

        /// <summary>
        /// Opens the help as a modal dialog owned by the first visible MainView, so it centres on
        /// and blocks the main window.
        /// </summary>
        protected override void ExecuteHelpCommand(object obj)
        {
            Window mainWindow = null;
            foreach (var window in Application.Current.Windows)
            {
                // Hidden main windows are skipped; if no visible one exists, mainWindow stays null
                // and the dialog opens without an owner.
                if (window as MainView is MainView mainView && mainView.IsVisible)
                {
                    mainWindow = mainView;
                    break;
                }
            }

            HelpAgentABCView helpAgentABCView = new HelpAgentABCView(mainWindow);

            _ = helpAgentABCView.ShowDialog();
        }

        /// <summary>
        /// True only with report access and a non-null classifier array whose entries are all
        /// non-null; an empty array aggregates to true, while a null context or array yields null
        /// and so false.
        /// </summary>
        protected override bool CanClassifiersCommand(object obj) =>
            Authorization.A_AgentABCReport?.Access == true &&
            UseClassifiersContext?.ClassificationAgent?.ArrayOfClassifier?.Select(x => x != null)?.Aggregate(true, (acc, x) => acc && x) == true;
        /// <summary>
        /// Opens the classifier picker seeded with the current selection; the picker's result
        /// replaces it only on OK.
        /// </summary>
        protected override void ExecuteClassifiersCommand(object obj)
        {
            SelectSorterView selectSalesmanView = new SelectSorterView(
                                                (Window)RuntimeEnvironment.GetValidWindowForOwner<MainView>(),
                                                UseClassifiersContext.ClassificationAgent);

            if (selectSalesmanView.ShowDialog() == true)
            {
                // Replacing the whole object, rather than editing it, is what CanCalculateCommand
                // will read on its next re-query.
                UseClassifiersContext.ClassificationAgent = selectSalesmanView.ClassificationResponse;
            }
        }

        /// <summary>
        /// Collects a line for each failing condition into the disabled tooltip, then returns the
        /// same conditions combined with AND, so the tooltip always explains why the button is off.
        /// </summary>
        protected override bool CanExportCommand(object obj)
        {
            string toolTipString = "";

            if (Authorization.A_AgentABCReport?.Access != true)
            {
                toolTipString += "\nNo se cuenta con acceso a este reporte";
            }

            if (Authorization.A_AgentABCReport?.Excel != true)
            {
                toolTipString += "\nNo se cuenta con permiso de exportación de este reporte";
            }

            if (ListOfRepresentation?.Any() != true)
            {
                toolTipString += "\nNo se encontraron opciones de representación disponibles";
            }

            // A null last filter means no calculation has finished yet; CreateExcel also reads its
            // dates for the sheet header.
            if (_lastFilterAnalisisABC == null)
            {
                toolTipString += "\nNo se ha calculado este reporte";
            }

            if (DgvList?.Any() != true)
            {
                toolTipString += "\nNo hay datos para exportar";
            }

            // The three busy flags make calculate, export and representation change mutually
            // exclusive.
            if (_isExecutingCalculate || _isExecutingExport || _isExecutingSelChange)
            {
                toolTipString += "\nUn procedimiento en ejecución";
            }

            // An empty string means every condition passed, so the disabled tooltip is cleared.
            if (!string.IsNullOrEmpty(toolTipString))
            {
                ExportCancelContext.ToolTipContentNotEnabled = $"Algunas condiciones no permiten:{toolTipString}";
            }
            else
            {
                ExportCancelContext.ToolTipContentNotEnabled = "";
            }

            return Authorization.A_AgentABCReport?.Access == true &&
                   Authorization.A_AgentABCReport?.Excel == true &&
                   ListOfRepresentation?.Any() == true &&
                   _lastFilterAnalisisABC != null &&
                   DgvList?.Any() == true &&
                   !_isExecutingCalculate &&
                   !_isExecutingExport &&
                   !_isExecutingSelChange;
        }

        /// <summary>
        /// Same pattern as CanExportCommand: every failing condition adds a line to the calculate
        /// button's disabled tooltip, and the return value repeats the checks.
        /// </summary>
        protected override bool CanCalculateCommand(object obj)
        {
            string toolTipString = "";

            if (Authorization.A_AgentABCReport?.Access != true)
            {
                toolTipString += "\nNo se cuenta con acceso a este reporte";
            }

            if (ItemOfRepresentation == null)
            {
                toolTipString += "\nNo se ha seleccionado ninguna forma de representación";
            }

            if (UseClassifiersContext?.ClassificationAgent?.ArrayOfClassifier?.Aggregate(true,
                    (acc, x) => acc && x != null) != true == true)
            {
                toolTipString += "\nProblemas con los clasificadores";
            }

            if (_isExecutingCalculate || _isExecutingExport || _isExecutingSelChange)
            {
                toolTipString += "\nUn procedimiento en ejecución";
            }

            if (!string.IsNullOrEmpty(toolTipString))
            {
                CalculateCancelContext.ToolTipContentNotEnabled = $"Algunas condiciones no permiten:{toolTipString}";
            }
            else
            {
                CalculateCancelContext.ToolTipContentNotEnabled = "";
            }

            // Calculation also requires every classifier slot to be non-null; an empty classifier
            // array passes, which matches the enabled tooltip saying no classifier means no
            // filter.
            return Authorization.A_AgentABCReport?.Access == true &&
                ItemOfRepresentation != null &&
                UseClassifiersContext?.ClassificationAgent?.ArrayOfClassifier?.Aggregate(true,
                    (acc, x) => acc && x != null) == true &&
                !_isExecutingCalculate &&
                !_isExecutingExport &&
                !_isExecutingSelChange;
        }
        #endregion

        #region Methods Export
        /// <summary>
        /// Builds the workbook on a thread-pool thread. The lambda returns a Task&lt;bool&gt;,
        /// which Task.Run unwraps, so the caller sees either true or the caught exception as a
        /// faulted task. The token only prevents the work from starting if it is already cancelled.
        /// </summary>
        protected override Task<bool> CreateExcel(string filename, List<ABCEntity> list, CancellationTokenSource cancellationTokenSource) =>
            Task.Run(() =>
            {
                Microsoft.Office.Interop.Excel.Application excelApp = null;
                Workbook workbook = null;
                List<Worksheet> sheets = null;
                try
                {
                    // The cursor belongs to the UI thread, so it is changed through the
                    // dispatcher.
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }));
                    if (!ProgressBarContext.IsIndeterminate)
                    {
                        ProgressBarContext.IsIndeterminate = true;
                    }

                    ProgressBarContext.ValueProgress = 0;
                    ProgressBarContext.DescriptionLabelProgress = "Iniciando instancia de Microsoft Excel";
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;

                    // Starting Excel can take a while, which is why the bar is indeterminate at
                    // this point.
                    excelApp = new Microsoft.Office.Interop.Excel.Application();
                    workbook = excelApp.Workbooks.Add();

                    // A new workbook's first sheet is reused, and one extra sheet is added per
                    // additional representation; with two representations the list holds two
                    // sheets, indexed in the same order as ListOfRepresentation.
                    sheets = new List<Worksheet>()
                    {

                        workbook.Worksheets[1],
                    };

                    for (int i = 1; i < ListOfRepresentation.Count; i++)
                    {
                        sheets.Add(workbook.Worksheets.Add());
                    }

                    // One pass per representation, filling sheets[i] for ListOfRepresentation[i].
                    for (int i = 0; i < ListOfRepresentation.Count; i++)
                    {
                        ABCPropertyValue enumValueInIteration = (ABCPropertyValue)ListOfRepresentation[i].EnumItem;

                        string sheetName = ABCPropertyValueEnumClass.NamesSheetByEnum(enumValueInIteration);

                        // Sixteen columns, A to P. Column A is a blank spacer (later set to width
                        // 1), and columns J to P are filled with formulas rather than values.
                        List<object> columnNames = new List<object>
                        {
                            "",
                            "#",
                            "Código",
                            "Agente",
                            "Importe Ventas",
                            "Descuento",
                            "Costo",
                            "Utilidad",
                            "Margen",
                            $"Participación\r\nRelativa\r\n{sheetName}",
                            $"Participación\r\nAcumulada\r\n{sheetName}",
                            "Clasificación\r\nABC",
                            "Participación\r\nAcumulada\r\nAgente",
                            $"Porcentaje de\r\nRepresentación\r\nClasificación\r\n{sheetName}",
                            "Porcentaje de\r\nRepresentación\r\nClasificación\r\nAgente",
                            "Búsqueda de\r\nValor\r\nlimitante A",
                        };

                        ProgressBarContext.DescriptionLabelProgress = $"Insertando encabezado de exportación Hoja {sheetName}";
                        // The column titles go on row 7 (rowColumnHeader - 1) and data starts on
                        // row 8. rowStart then advances as the current data row.
                        int rowColumnHeader = 8;
                        int rowStart = 8;

                        ParamsHeaderExportWorksheet paramsHeaderExport = new ParamsHeaderExportWorksheet
                        {
                            Workbook = workbook,
                            Worksheet = sheets[i],
                            FirstColumn = 1,
                            LastColumn = (uint)columnNames.Count - 5,
                            SystemName = Domain.RuntimeEnvironment.SystemName,
                            SystemVersion = Domain.RuntimeEnvironment.Version,
                            DTGeneration = DateTime.Now,
                            Company = Properties.Settings.Default.CompanyName,
                            ExportTitle = $"Análisis ABC de Agente",
                            DescriptionLabel1 = $"Fecha Inicial: {_lastFilterAnalisisABC.InitialDate:dd/MM/yyyy} a  Fecha Final: {_lastFilterAnalisisABC.FinalDate:dd/MM/yyyy}",
                            DescriptionLabel2 = ""
                        };
                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(paramsHeaderExport);

                        ParamsHeaderColumnsWorksheet paramsHeaderColumns = new ParamsHeaderColumnsWorksheet
                        {
                            Workbook = workbook,
                            Worksheet = sheets[i],
                            ColumnHeaders = columnNames.ToArray(),
                            Row = (uint)rowColumnHeader - 1,
                            LeftColumn = 1,
                            IsWithAutoFilter = true,
                            InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                            FontColor = RuntimeEnvironment.FontColorHeaders,
                        };
                        ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderColumnsWorksheetBy(paramsHeaderColumns);

                        // One row per agent and one slot per column, written to Excel in a single
                        // Range.Value assignment rather than cell by cell.
                        object[,] valuesRows = new object[list.Count, columnNames.Count];

                        ProgressBarContext.IsIndeterminate = false;
                        ProgressBarContext.DescriptionLabelProgress = $"Procesando filas Hoja {sheetName}";

                        sheets[i].Name = sheetName;

                        // Copies this representation's ABC values onto each shared list item so
                        // the rest of the pass reads them from the item itself. Agents without
                        // values get Number -1 and sort first. The query is lazy, so every later
                        // enumeration (OrderBy, LastOrDefault, foreach) reruns this Select and
                        // rewrites the same values.
                        var orderedAgentsABC = list.AsParallel()
                                                     .WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor())
                                                     .Select(item =>
                                                     {
                                                         if (item.DictionaryPropsABCValue.TryGetValue(enumValueInIteration, out PropsABCOnValue propsABC))
                                                         {
                                                             item.Number = propsABC.Number;
                                                             item.RelativePartInv = propsABC.RelativePartInv;
                                                             item.CumulativePartInv = propsABC.CumulativePartInv;
                                                             item.CumulativePartItem = propsABC.CumulativePartItem;
                                                             item.Classification = propsABC.Classification;
                                                         }
                                                         else
                                                         {
                                                             item.Number = -1;
                                                         }
                                                         return item;
                                                     })
                                     .OrderBy(x => x.Number);

                        // Chooses the column that holds the ranked measure and its grand total.
                        // Net uses column 5 (Importe Ventas) and Utility uses column 8 (Utilidad);
                        // each relative-share formula divides by this total.
                        string valueNetNationalExportPulen = null;
                        double valueNetNational = 0;
                        switch (enumValueInIteration)
                        {
                            case ABCPropertyValue.Net:
                                {
                                    valueNetNationalExportPulen = UtilitiesForExcel.GetExcelColumnName(5);
                                    valueNetNational = list.Sum(x => x.Net);
                                    break;
                                }
                            case ABCPropertyValue.Utility:
                                {
                                    valueNetNationalExportPulen = UtilitiesForExcel.GetExcelColumnName(8);
                                    valueNetNational = list.Sum(x => x.Utility);
                                    break;
                                }
                        }

                        int idx = 0;
                        // Last data row; for example, 10 agents give 8 + 10 - 1 = 17.
                        int lastRowReport = rowStart + list.Count - 1;
                        // Row of the agent whose SearchValueLimitA is closest to zero, found
                        // through its Number. Number 3 gives row 8 + 3 - 1 = 10. An empty list
                        // gives 0 and so row 7, the column-title row.
                        int lastRowStartSearchValueLimitA = rowColumnHeader +
                                                            (orderedAgentsABC.OrderBy(x => Math.Abs(x.SearchValueLimitA))
                                                                                .FirstOrDefault()?
                                                                                .Number ?? 0) - 1;

                        // The cumulative shares of the last A-class agent mark where class A ends;
                        // NaN becomes 0 so it is never written into a formula.
                        var recordCumulativePartLastClassA = orderedAgentsABC.LastOrDefault(x => x.Classification.Equals("A"));
                        double cumulativePartLastClassACumulativePartInv = 0;
                        double cumulativePartLastClassACumulativePartItem = 0;
                        if (recordCumulativePartLastClassA != null)
                        {
                            cumulativePartLastClassACumulativePartInv = !double.IsNaN(recordCumulativePartLastClassA.CumulativePartInv) ?
                                                                        recordCumulativePartLastClassA.CumulativePartInv :
                                                                        0;
                            cumulativePartLastClassACumulativePartItem = !double.IsNaN(recordCumulativePartLastClassA.CumulativePartItem) ?
                                                                         recordCumulativePartLastClassA.CumulativePartItem :
                                                                         0;
                        }

                        // The same limits for the end of class B; the class-representation
                        // formulas use the difference between the B and A limits as the share of
                        // class B.
                        var recordCumulativePartLastClassB = orderedAgentsABC.LastOrDefault(x => x.Classification.Equals("B"));
                        double cumulativePartLastClassBCumulativePartInv = 0;
                        double cumulativePartLastClassBCumulativePartItem = 0;
                        if (recordCumulativePartLastClassB != null)
                        {
                            cumulativePartLastClassBCumulativePartInv = !double.IsNaN(recordCumulativePartLastClassB.CumulativePartInv) ?
                                                                        recordCumulativePartLastClassB.CumulativePartInv :
                                                                        0;
                            cumulativePartLastClassBCumulativePartItem = !double.IsNaN(recordCumulativePartLastClassB.CumulativePartItem) ?
                                                                         recordCumulativePartLastClassB.CumulativePartItem :
                                                                         0;
                        }

                        foreach (var agent in orderedAgentsABC)
                        {
                            // Column A stays blank as a spacer.
                            valuesRows[idx, 0] = "";
                            valuesRows[idx, 1] = agent.Number;
                            valuesRows[idx, 2] = UtilitiesForExcel.NormaliceTextCodesForExcel(agent.Code);
                            valuesRows[idx, 3] = UtilitiesForExcel.NormaliceTextNamesForExcel(agent.Name);
                            valuesRows[idx, 4] = agent.Net;
                            valuesRows[idx, 5] = agent.Discount;
                            // Without sales-utility access, cost, utility and margin are written
                            // as 0; those columns are deleted further down.
                            valuesRows[idx, 6] = RuntimeEnvironment.SalesUtilityAccess ? agent.Cost : 0;
                            valuesRows[idx, 7] = RuntimeEnvironment.SalesUtilityAccess ? agent.Utility : 0;
                            valuesRows[idx, 8] = RuntimeEnvironment.SalesUtilityAccess ? agent.Margin : 0;

                            // Relative share: this row's value in the selected column divided by
                            // the grand total; for example, E8 = 500 with a total of 2000 gives
                            // 0.25.
                            valuesRows[idx, 9] = $"={valueNetNationalExportPulen}{rowStart}/{valueNetNational.ToString(CultureInfo.InvariantCulture)}";
                            // Running total of the relative shares; the first data row just copies
                            // J8.
                            valuesRows[idx, 10] = idx > 0 ? $"=K{rowStart - 1} + J{rowStart}" : $"=J{rowColumnHeader}";
                            // Class from the cumulative share and the previous row's class, so
                            // classes can only move A to B to C. For example, K = 0.85 after an A
                            // row gives B; K = 0.97 after a B row gives C. The first data row
                            // compares against the column-title cell and always yields A.
                            valuesRows[idx, 11] = $"=IF(AND(K{rowStart}>0.95, OR(L{rowStart - 1}=\"C\", L{rowStart - 1}=\"B\")), \"C\", IF(AND(K{rowStart}>0.80, OR(L{rowStart - 1}=\"B\", L{rowStart - 1}=\"A\")),\"B\",\"A\"))";
                            // Cumulative share of agents: rank over agent count, for example rank
                            // 3 of 10 gives 0.3.
                            valuesRows[idx, 12] = $"=B{rowStart}/{list.Count}";
                            // Share of the measure held by this row's class: A's limit; B's limit
                            // minus A's; for C, 1 minus both; 0 for any other text.
                            valuesRows[idx, 13] = $"=IF(L{rowStart}=\"A\", {cumulativePartLastClassACumulativePartInv.ToString(CultureInfo.InvariantCulture)}," +
                                                  $"IF(L{rowStart}=\"B\", {cumulativePartLastClassBCumulativePartInv.ToString(CultureInfo.InvariantCulture)} - {cumulativePartLastClassACumulativePartInv.ToString(CultureInfo.InvariantCulture)}," +
                                                  $"IF(L{rowStart}=\"C\", 1 - ({cumulativePartLastClassBCumulativePartInv.ToString(CultureInfo.InvariantCulture)} - {cumulativePartLastClassACumulativePartInv.ToString(CultureInfo.InvariantCulture)}) - {cumulativePartLastClassACumulativePartInv.ToString(CultureInfo.InvariantCulture)}," +
                                                  "0)))";
                            // The same class split, measured by share of agents instead of share
                            // of the measure.
                            valuesRows[idx, 14] = $"=IF(L{rowStart}=\"A\", {cumulativePartLastClassACumulativePartItem.ToString(CultureInfo.InvariantCulture)}," +
                                                  $"IF(L{rowStart}=\"B\", {cumulativePartLastClassBCumulativePartItem.ToString(CultureInfo.InvariantCulture)} - {cumulativePartLastClassACumulativePartItem.ToString(CultureInfo.InvariantCulture)}," +
                                                  $"IF(L{rowStart}=\"C\", 1 - ({cumulativePartLastClassBCumulativePartItem.ToString(CultureInfo.InvariantCulture)} - {cumulativePartLastClassACumulativePartItem.ToString(CultureInfo.InvariantCulture)}) - {cumulativePartLastClassACumulativePartItem.ToString(CultureInfo.InvariantCulture)}," +
                                                  "0)))";
                            // Limit-A search value: one minus the cumulative measure share minus
                            // the cumulative agent share.
                            valuesRows[idx, 15] = $"=1-K{rowStart}-M{rowStart}";

                            idx++;
                            rowStart++;

                            // Reports row progress against the total agent count.
                            ProgressBarContext.SetValueProgressNonConcurrent(idx, list.Count);
                        }

                        ProgressBarContext.DescriptionLabelProgress = $"Aplicando formatos y estilos Hoja {ABCPropertyValueEnumClass.NamesSheetByEnum(enumValueInIteration)}";
                        ProgressBarContext.IsIndeterminate = true;

                        // Whole data block, A8 to column 16 of the last row, matching the array's
                        // shape, so a single assignment fills every value and formula; each cell
                        // then gets a continuous border.
                        Microsoft.Office.Interop.Excel.Range rangeData = sheets[i].Range[$"A{rowColumnHeader}:" +
                                                                       $"{UtilitiesForExcel.GetExcelColumnName(valuesRows.GetLength(1))}" +
                                                                       $"{rowColumnHeader + valuesRows.GetLength(0) - 1}"];

                        if (rangeData != null)
                        {
                            rangeData.Value = valuesRows;
                            rangeData.Borders.LineStyle = XlLineStyle.xlContinuous;
                            _ = Marshal.ReleaseComObject(rangeData);
                        }

                        // Marks the column title of the ranked measure on row 7 with a fixed fill
                        // color.
                        Microsoft.Office.Interop.Excel.Range rangeLeftCellHighlightSelect = sheets[i].Range[$"{valueNetNationalExportPulen}{rowColumnHeader - 1}:" +
                                                                                                      $"{valueNetNationalExportPulen}{rowColumnHeader - 1}"];

                        if (rangeLeftCellHighlightSelect != null)
                        {
                            rangeLeftCellHighlightSelect.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#7030a0");
                            _ = Marshal.ReleaseComObject(rangeLeftCellHighlightSelect);
                        }

                        // Fills that measure's data cells from row 8 to the last row in a lighter
                        // fixed color.
                        Microsoft.Office.Interop.Excel.Range rangeDataHighlightSelect = sheets[i].Range[$"{valueNetNationalExportPulen}{rowColumnHeader}:" +
                                                                                                  $"{valueNetNationalExportPulen}{lastRowReport}"];
                        if (rangeDataHighlightSelect != null)
                        {
                            rangeDataHighlightSelect.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#cc99ff");
                            _ = Marshal.ReleaseComObject(rangeDataHighlightSelect);
                        }

                        // Highlights the whole row of the agent found for the limit-A search
                        // value.
                        Microsoft.Office.Interop.Excel.Range rangeStartSearchValueLimitAHighlightSelect = sheets[i].Range[$"A{lastRowStartSearchValueLimitA}:" +
                                                                                                                          $"{UtilitiesForExcel.GetExcelColumnName(valuesRows.GetLength(1))}" +
                                                                                                                          $"{lastRowStartSearchValueLimitA}"];
                        if (rangeStartSearchValueLimitAHighlightSelect != null)
                        {
                            rangeStartSearchValueLimitAHighlightSelect.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#FFC000");
                            _ = Marshal.ReleaseComObject(rangeStartSearchValueLimitAHighlightSelect);
                        }

                        // Money format for sales, discount, cost and profit, with negatives in red
                        // and in parentheses.
                        Microsoft.Office.Interop.Excel.Range rangeIntegerNumber = sheets[i].Range[$"E{rowColumnHeader}:H{rowColumnHeader + valuesRows.GetLength(0) - 1}"];
                        if (rangeIntegerNumber != null)
                        {
                            rangeIntegerNumber.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                            _ = Marshal.ReleaseComObject(rangeIntegerNumber);
                        }

                        // Percent format for margin through cumulative share and for columns M to
                        // P; column L is skipped because it holds the class letter.
                        Microsoft.Office.Interop.Excel.Range rangeFloatNumberRelativeAccumulated = sheets[i].Range[$"I{rowColumnHeader}:K{rowColumnHeader + valuesRows.GetLength(0) - 1}," +
                                                   $"M{rowColumnHeader}:P{rowColumnHeader + valuesRows.GetLength(0) - 1}"];
                        if (rangeFloatNumberRelativeAccumulated != null)
                        {
                            rangeFloatNumberRelativeAccumulated.NumberFormat = "0.00%_);[Red](0.00%)";
                            _ = Marshal.ReleaseComObject(rangeFloatNumberRelativeAccumulated);
                        }

                        // For users without sales-utility access, the zeroed cost, utility and
                        // margin columns are removed from the column-title row down.
                        if (!RuntimeEnvironment.SalesUtilityAccess)
                        {
                            Microsoft.Office.Interop.Excel.Range rangeHeaderHide = sheets[i].Range[$"G{rowColumnHeader - 1}:I{lastRowReport}"];
                            if (rangeHeaderHide != null)
                            {
                                rangeHeaderHide.Delete();
                                _ = Marshal.ReleaseComObject(rangeHeaderHide);
                            }
                        }

                        // Layout settings are best effort: a COM failure here is ignored, so the
                        // workbook is still saved.
                        try
                        {
                            Worksheet worksheet = sheets[i];

                            worksheet.Columns.AutoFit();
                            // Gridlines, split and freeze apply to the active window, so the sheet
                            // must be activated first.
                            worksheet.Activate();

                            worksheet.Columns[1].ColumnWidth = 1;

                            worksheet.Application.ActiveWindow.DisplayGridlines = false;
                            // Freezes everything above row 8, keeping the report header and column
                            // titles visible while scrolling.
                            worksheet.Application.ActiveWindow.SplitRow = rowColumnHeader - 1;
                            worksheet.Application.ActiveWindow.FreezePanes = true;
                            UtilitiesForExcel.IncrementColumnWidth(ref worksheet, columnNames.Count);
                        }
                        catch (COMException)
                        {
                        }
                    }

                    workbook.Application.ScreenUpdating = true;
                    workbook.Application.EnableEvents = true;
                    workbook.Application.Calculation = XlCalculation.xlCalculationAutomatic;

                    // With alerts off, SaveAs does not stop to ask before overwriting an existing
                    // file.
                    excelApp.DisplayAlerts = false;
                    workbook.SaveAs(filename);
                    workbook.Close(true);
                    excelApp.Quit();

                    return Task.FromResult(true);
                }
                catch (Exception ex)
                {
                    try { workbook?.Close(false); } catch (COMException) { }
                    try { excelApp?.Quit(); } catch (COMException) { }
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    // Each sheet, the workbook and the Excel application hold COM references,
                    // which are released here on both the success and the failure path.
                    sheets?.ForEach((ws) => { _ = Marshal.ReleaseComObject(ws); });
                    sheets = null;

                    if (workbook != null)
                    {
                        _ = Marshal.ReleaseComObject(workbook);
                    }

                    if (excelApp != null)
                    {
                        _ = Marshal.ReleaseComObject(excelApp);
                    }
                    // Intermediate COM objects (collections, borders, interiors, windows) are
                    // released by running the finalizers of their wrappers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);
        #endregion
    }
}
