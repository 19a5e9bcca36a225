using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.BaseReport;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.Domain.ViewModelsBase
{
    /// <summary>
    /// Base of the profit grids hosted in BaseReport (per document, product, agent, customer and
    /// annual customer): loads the grid through the movement processor, pushes the totals to the
    /// BaseReport bar, builds the 80/20 subset of another grid and writes the Excel blocks that the
    /// subclasses fill.
    /// </summary>
    internal abstract class DgvUtilityViewModelBase<T> : ViewModelBase, IDgvsReport8020<T> where T : Amount
    {
        #region Attributes
        /// <summary>
        /// Excel interop objects shared by the export methods of the subclasses and by FillExcel,
        /// which always writes on the sheet held in ws.
        /// </summary>
        protected Excel.Application app;
        protected Excel.Workbook wb;
        protected Excel.Worksheet ws;

        /// <summary>
        /// Token of the running load or export; a cancelled source stays cancelled, so every run
        /// creates a new one.
        /// </summary>
        protected CancellationTokenSource CancelTokenGlobal = new CancellationTokenSource();

        /// <summary>
        /// Plural name of the grid rows ("Productos", "Agentes"...), used in the 80/20 file name.
        /// </summary>
        protected readonly string EntityName;

        protected readonly IDocumentRepository DocumentRepository = new DocumentRepository();

        private List<T> _DgvUtilityList;
        private T _DgvUtilityCurrent;
        #endregion

        #region Properties
        public FilterReport Filter { get; set; }
        public bool Permission_Excel { get; set; }

        /// <summary>
        /// View model of the report that hosts this grid: BaseReport itself, or the utility view
        /// model rendered inside BaseReport.
        /// </summary>
        public ViewModelBase ViewModelFather { get; set; }

        public List<T> DgvUtilityList
        {
            get => _DgvUtilityList;
            set
            {
                _DgvUtilityList = value;
                OnPropertyChanged(nameof(DgvUtilityList));
            }
        }

        public T DgvUtilityCurrent
        {
            get => _DgvUtilityCurrent;
            set
            {
                _DgvUtilityCurrent = value;
                OnPropertyChanged(nameof(DgvUtilityCurrent));
            }
        }

        /// <summary>
        /// Double click on a grid row: opens the detail of DgvUtilityCurrent.
        /// </summary>
        public ICommand ClickDgvDocumentCommand { get; }
        #endregion

        #region Constructors
        protected DgvUtilityViewModelBase()
        {
            ClickDgvDocumentCommand = new ViewModelCommand(ExecuteClickDgvDocument, obj => DgvUtilityCurrent != null);
        }

        /// <summary>
        /// Used by the 80/20 grids, which receive the filter of the report they come from.
        /// </summary>
        protected DgvUtilityViewModelBase(FilterReport Filter, string entityName) : this()
        {
            this.Filter = Filter;
            EntityName = entityName;
        }
        #endregion

        #region Abstract Methods
        protected abstract void ExecuteClickDgvDocument(object obj);

        /// <summary>
        /// Reloads DgvUtilityList from Filter and recalculates the totals.
        /// </summary>
        internal abstract Task LoadDgvWithFilter();

        /// <summary>
        /// Writes the movements processed in the layout of export.ModeReport to a new workbook.
        /// </summary>
        protected abstract void CreateExcel(string filename, FilterReport filter, Export export, List<DocumentMovent> list);

        /// <summary>
        /// Writes the rows of an 80/20 grid to a new workbook: number, code and name when the row
        /// has them, then the five amounts, with totals.
        /// </summary>
        protected virtual async Task CreateExcel(string filename, FilterReport filter, List<T> list)
        {
            CancelTokenGlobal = new CancellationTokenSource();
            BaseReportViewModel BRVM = AsignBaseReport();
            int columns = 8, InitRowValues = 8, i = 0;
            object[,] dataInArray = new object[list.Count, columns];

            await Task.Run(() =>
            {
                app = new Excel.Application();
                wb = app.Workbooks.Add();
                ws = (Excel.Worksheet)wb.Worksheets[1];

                Headers.HeaderExportWorksheetBy(new ParamsHeaderExportWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    FirstColumn = 1,
                    LastColumn = 10,
                    SystemName = RuntimeEnvironment.SystemName,
                    SystemVersion = RuntimeEnvironment.Version,
                    DTGeneration = DateTime.Now,
                    Company = Properties.Settings.Default.CompanyName,
                    ExportTitle = $"Reporte 8020 Utilidad {EntityName}",
                    DescriptionLabel1 = $"{filter.InitialDate:dd/MM/yyyy} Al {filter.FinalDate:dd/MM/yyyy}",
                    DescriptionLabel2 = $"Documento Modelo: {filter.ModelName}"
                });
                Headers.HeaderColumnsWorksheetBy(new ParamsHeaderColumnsWorksheet
                {
                    Workbook = wb,
                    Worksheet = ws,
                    ColumnHeaders = new object[] { "#", "Código", "Nombre", "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" },
                    Row = (uint)(InitRowValues - 1),
                    LeftColumn = 1,
                    IsWithAutoFilter = true,
                    InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                    FontColor = RuntimeEnvironment.FontColorHeaders
                });

                BRVM.VisibilityProgress = Visibility.Visible;
                foreach (T item in list)
                {
                    if (CancelTokenGlobal.Token.IsCancellationRequested) break;

                    // Code and Name are read by name because not every row type has them (the
                    // document rows have a series and folio instead).
                    dataInArray[i, 0] = string.Format("{0}", i + 1);
                    dataInArray[i, 1] = UtilitiesForExcel.NormaliceTextCodesForExcel(typeof(T).GetProperty("Code")?.GetValue(item) as string);
                    dataInArray[i, 2] = typeof(T).GetProperty("Name")?.GetValue(item) as string ?? "";
                    dataInArray[i, 3] = string.Format("{0}", item.SalesAmount);
                    dataInArray[i, 4] = string.Format("{0}", item.Discount);
                    dataInArray[i, 5] = string.Format("{0}", item.AmountCost);
                    dataInArray[i, 6] = string.Format("{0}", item.Utility);
                    dataInArray[i, 7] = string.Format("{0}", item.Margin);
                    i++;
                    BRVM.SetValueProgressNonConcurrent(i, list.Count);
                }

                BRVM.IsIndeterminate = true;
                FillExcel(columns, 4, 7, 8, InitRowValues, dataInArray, i, true, true, false, false, false, 0, 0, ActionModeFormulaExcel.FormulaWithComplexSubtotal);
                ws.Columns.AutoFit();
                UtilitiesForExcel.SaveWorkbookAndQuitApplication(app, wb, filename);
                BRVM.VisibilityProgress = Visibility.Hidden;
                BRVM.IsIndeterminate = false;
            });
        }
        #endregion

        #region Methods
        public bool DgvIsEmptyOrNull() => DgvUtilityList == null || DgvUtilityList.Count == 0;

        internal void CancelGlobalToken() => CancelTokenGlobal.Cancel();

        /// <summary>
        /// BaseReport that shows the totals and the progress bar: the father itself, or the father
        /// of the utility report that hosts this grid.
        /// </summary>
        protected BaseReportViewModel AsignBaseReport() => ViewModelFather as BaseReportViewModel ?? (ViewModelFather as IBaseReportExport)?.ViewModelFather;

        /// <summary>
        /// Sums the rows into the BaseReport totals bar. The margin is recomputed from the sums
        /// (utility over sales minus discount) the same way the movement processor does, so it is
        /// not an average of the row margins.
        /// </summary>
        protected void CalculateTotals(BaseReportViewModel baseReport, IEnumerable<Amount> list)
        {
            List<Amount> rows = list.ToList();
            decimal neto = (decimal)rows.Sum(x => x.SalesAmount);
            decimal discount = (decimal)rows.Sum(x => x.Discount);
            decimal utility = (decimal)rows.Sum(x => x.Utility);

            baseReport.SetterTotals(new TotalBaseReport
            {
                TotalRecord = rows.Count,
                TotalNeto = neto,
                TotalDiscount = discount,
                TotalCost = (decimal)rows.Sum(x => x.AmountCost),
                TotalUtility = utility,
                TotalMargin = neto - discount != 0 ? Math.Round(utility / (neto - discount), 4) : 0
            });
        }

        /// <summary>
        /// Queries the sales movements of the filter and aggregates them in the given layout and
        /// grouping. Cancelling keeps what was aggregated so far. Grid loads pass
        /// showErrorCases so the documents skipped for negative units are reported once; exports
        /// of the same data do not repeat the message.
        /// </summary>
        protected async Task<List<DocumentMovent>> DataWithFilterAsync(FilterReport filter, ModeReportGeneration mode, ByWay by, bool showErrorCases = false)
        {
            BaseReportViewModel baseReport = AsignBaseReport();
            baseReport.IsIndeterminate = true;
            baseReport.VisibilityProgress = Visibility.Visible;

            List<DocumentMovent> list = await DocumentRepository.GetDocument(filter, RuntimeEnvironment.LevelUser, CancelTokenGlobal.Token);

            UseMovementRecordsProcessor processor = new UseMovementRecordsProcessor();
            baseReport.IsIndeterminate = false;
            int count = 0;
            foreach (DocumentMovent item in list)
            {
                if (CancelTokenGlobal.Token.IsCancellationRequested) break;

                item.AjustInCurrencyIfRequire();
                processor.AggregationByWay(processor.TransformItemByWay(filter, item, mode, by), mode, by);
                baseReport.SetValueProgressNonConcurrent(++count, list.Count);
            }
            baseReport.VisibilityProgress = Visibility.Hidden;

            if (showErrorCases) processor.ShowErrorCases();

            return processor.DocumentMovementsOut;
        }

        /// <summary>
        /// Export chosen in the export dialog: the movements are queried again in the layout and
        /// grouping of the export and written by the subclass.
        /// </summary>
        internal async Task ExecuteExportExcel(Export export, string filename)
        {
            CancelTokenGlobal = new CancellationTokenSource();
            List<DocumentMovent> list = await DataWithFilterAsync(Filter, export.ModeReport, export.ModeByWay);
            await Task.Run(() => CreateExcel(filename, Filter, export, list));
        }

        /// <summary>
        /// 80/20 (Pareto) rows: the rows with the highest sales, taken until they add up to 80% of
        /// the sales amount of the report they come from. The row that crosses 80% is kept, so
        /// sales of 50, 30, 15 and 5 out of 100 give the first two.
        /// </summary>
        public void LoadData8020(List<T> list, double SalesAmount)
        {
            double limit = SalesAmount * 0.8, cumulative = 0;

            DgvUtilityList = list.OrderByDescending(x => x.SalesAmount)
                                 .TakeWhile(x =>
                                 {
                                     bool take = cumulative < limit;
                                     cumulative += x.SalesAmount;
                                     return take;
                                 })
                                 .ToList();
            DgvUtilityCurrent = DgvUtilityList.FirstOrDefault();
            CalculateTotals(AsignBaseReport(), DgvUtilityList);
        }

        /// <summary>
        /// Export button of the 80/20 window: asks for the file and writes the rows shown.
        /// </summary>
        public async void ExportExcel8020()
        {
            try
            {
                string folder = Properties.Settings.Default.CompanyRoute + @"\Reportes Tablero";
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                SaveFileDialog dialogSave = new SaveFileDialog
                {
                    InitialDirectory = folder,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = $"Reporte_8020_Utilidad_{EntityName}_{Filter.InitialDate:dd-MM-yyyy}_al_{Filter.FinalDate:dd-MM-yyyy}"
                };
                if (dialogSave.ShowDialog() != true) return;

                if (File.Exists(dialogSave.FileName))
                {
                    if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                    {
                        MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    File.Delete(dialogSave.FileName);
                }

                await CreateExcel(dialogSave.FileName, Filter, DgvUtilityList);
                Process.Start(dialogSave.FileName);
            }
            catch (Exception ex)
            {
                Configuracion.GuardarError($"{ex}");
                MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo \n" +
                 ex.Message, "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes the first <paramref name="rows"/> rows of dataInArray on ws from row
        /// InitRowValues and formats them: columnInitImport..columnFinImport are amounts,
        /// columnMargin the margin; RequireColUnits marks the column before the amounts as units
        /// and RequireColPendingUnits the column after the margin as pending units. With
        /// FirstColumn &gt; 0 every column after it is numeric (per-month blocks), and the ones
        /// whose header starts with "Margen" are margins. RequireTotals adds a totals row one row
        /// below the data: SUM per column (simple) or SUBTOTAL(9), which follows the autofilter
        /// (complex), or always SUBTOTAL when EnableFilter; each margin is the utility of its block
        /// over sales minus discount. RequireUnitsByTypeProduct writes the unit totals passed
        /// instead of a formula: other types on the totals row, packages (type 2) below it.
        /// </summary>
        protected void FillExcel(int columns, int columnInitImport, int columnFinImport, int columnMargin, int InitRowValues,
            object[,] dataInArray, int rows, bool RequireTotals, bool RequireBorders, bool RequireColUnits, bool RequireColPendingUnits,
            bool RequireUnitsByTypeProduct, double UnitsTypeProduct2, double UnitsOtherTypes, ActionModeFormulaExcel actionModeFormula,
            bool EnableFilter = false, int FirstColumn = 0)
        {
            if (rows <= 0) return;

            int lastRow = InitRowValues + rows - 1, rowTotal = lastRow + 2;
            int columnUnits = RequireColUnits ? columnInitImport - 1 : -1;
            int columnPending = RequireColPendingUnits ? columnMargin + 1 : -1;
            int firstNumeric = FirstColumn > 0 ? FirstColumn + 1 : RequireColUnits ? columnUnits : columnInitImport;
            string L(int column) => UtilitiesForExcel.GetExcelColumnName(column);
            Excel.Range Column(int column, int lastRowFormat) => ws.Range[$"{L(column)}{InitRowValues}:{L(column)}{lastRowFormat}"];

            // Only the filled rows are written; the array may be longer (cancelled loop or rows
            // reserved for separators).
            object[,] block = dataInArray;
            if (rows < dataInArray.GetLength(0))
            {
                block = new object[rows, dataInArray.GetLength(1)];
                Array.Copy(dataInArray, block, rows * dataInArray.GetLength(1));
            }
            Excel.Range rangeData = ws.Range[$"A{InitRowValues}:{L(columns)}{lastRow}"];
            rangeData.Value = block;
            if (RequireBorders) UtilitiesForExcel.RangeLineBorder(rangeData);

            // Margin columns: the main one and, in per-month blocks, those headed "Margen".
            List<int> margins = Enumerable.Range(firstNumeric, Math.Max(0, columnInitImport - firstNumeric))
                .Where(c => FirstColumn > 0 && Convert.ToString((object)ws.Cells[InitRowValues - 1, c].Value).StartsWith("Margen"))
                .Append(columnMargin).ToList();
            List<int> amounts = Enumerable.Range(firstNumeric, columnFinImport - firstNumeric + 1)
                .Where(c => c != columnUnits && !margins.Contains(c)).ToList();

            int lastRowFormat = RequireTotals ? rowTotal + (RequireUnitsByTypeProduct ? 1 : 0) : lastRow;
            amounts.ForEach(c => UtilitiesForExcel.RangeNumberFormatCurrency(Column(c, lastRowFormat)));
            margins.ForEach(c => Column(c, lastRowFormat).NumberFormat = "0.00%_);[Red](0.00%)");
            foreach (int c in new[] { columnUnits, columnPending }.Where(c => c > 0))
                UtilitiesForExcel.RangeNumberFormatUnits(Column(c, lastRowFormat));

            if (!RequireTotals) return;

            string function = EnableFilter || actionModeFormula == ActionModeFormulaExcel.FormulaWithComplexSubtotal ? "SUBTOTAL(9," : "SUM(";
            int columnLabel = Math.Max(1, firstNumeric - 1);
            ws.Range[$"{L(columnLabel)}{rowTotal}"].Value = "Total";
            foreach (int c in amounts.Concat(new[] { columnUnits, columnPending }.Where(c => c > 0)))
                ws.Range[$"{L(c)}{rowTotal}"].Value = $"={function}{L(c)}{InitRowValues}:{L(c)}{lastRow})";
            // Block of a margin: sales four columns to its left, discount three, utility one.
            foreach (int c in margins)
                ws.Range[$"{L(c)}{rowTotal}"].Value = $"=IFERROR({L(c - 1)}{rowTotal}/({L(c - 4)}{rowTotal}-{L(c - 3)}{rowTotal}),0)";

            if (RequireUnitsByTypeProduct && RequireColUnits)
            {
                ws.Range[$"{L(columnUnits)}{rowTotal}"].Value = UnitsOtherTypes;
                ws.Range[$"{L(columnLabel)}{rowTotal + 1}"].Value = "Total Paquetes";
                ws.Range[$"{L(columnUnits)}{rowTotal + 1}"].Value = UnitsTypeProduct2;
            }

            Excel.Range rangeTotal = ws.Range[$"{L(columnLabel)}{rowTotal}:{L(Math.Max(columnMargin, columnPending))}{rowTotal}"];
            UtilitiesForExcel.RangeLineBorder(rangeTotal);
            UtilitiesForExcel.RangeFontBold(rangeTotal);
        }
        #endregion
    }
}
