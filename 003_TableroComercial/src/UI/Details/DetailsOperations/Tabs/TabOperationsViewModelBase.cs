/*
 * Base of the two tabs of the operations detail window (documents and products of one agent or
 * customer). On creation it queries the sales movements of the father's filter narrowed to that
 * entity, aggregates them with the movement processor in the layout of the tab, numbers the rows
 * and sums the totals. ExecuteReportCommand writes the rows to an Excel workbook when the user has
 * the Excel permission.
 */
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
using Microsoft.Win32;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.UI.Details.DetailsOperations.Tabs
{
    /// <summary>
    /// Rows of type T built from the movements of the entity that DetailsOperationsViewModel shows.
    /// </summary>
    internal abstract class TabOperationsViewModelBase<T> : ViewModelBase, IDetailsViewModel where T : Amount
    {
        #region Attributes
        /// <summary>
        /// Name of the list property of the subclass that the view binds, raised when the rows change.
        /// </summary>
        private readonly string ListName;
        private List<T> _rows = new List<T>();
        private double _totalCost, _totalUtility, _totalMargin;
        private Visibility _visibilityProgress = Visibility.Collapsed;
        private bool _isExecutingExportExcel;

        protected CancellationTokenSource CancelTokenGlobal = new CancellationTokenSource();
        protected readonly IDocumentRepository DocumentRepository = new DocumentRepository();
        #endregion

        #region Properties
        public DetailsOperationsViewModel Father { get; }
        public bool Permission_Excel { get; set; }

        protected List<T> Rows
        {
            get => _rows;
            set
            {
                _rows = value;
                OnPropertyChanged(ListName);
            }
        }

        public double TotalCost { get => _totalCost; set { _totalCost = value; OnPropertyChanged(nameof(TotalCost)); } }
        public double TotalUtility { get => _totalUtility; set { _totalUtility = value; OnPropertyChanged(nameof(TotalUtility)); } }
        public double TotalMargin { get => _totalMargin; set { _totalMargin = value; OnPropertyChanged(nameof(TotalMargin)); } }
        public Visibility VisibilityProgress { get => _visibilityProgress; set { _visibilityProgress = value; OnPropertyChanged(nameof(VisibilityProgress)); } }

        /// <summary>
        /// Exports the rows to Excel; enabled with the Excel permission, rows and no export running.
        /// </summary>
        public ICommand ExecuteReportCommand { get; }
        #endregion

        #region Constructors
        protected TabOperationsViewModelBase(string listName)
        {
            ListName = listName;
            ExecuteReportCommand = new ViewModelCommand(async obj => await ExecuteExportExcelAsync(),
                obj => Permission_Excel && !DgvIsEmptyOrNull() && !_isExecutingExportExcel);
        }

        protected TabOperationsViewModelBase(string listName, DetailsOperationsViewModel father) : this(listName)
        {
            Father = father;
            Permission_Excel = father.Permission_Excel;
            LoadData();
        }
        #endregion

        #region Abstract Methods
        /// <summary>
        /// Query of the tab for an agent or a customer (for example DocumentAgent or ProductCustomer).
        /// </summary>
        protected abstract TypeReport TypeReportFor(ByWay entity);
        /// <summary>
        /// Grouping and layout the movement processor aggregates in.
        /// </summary>
        protected abstract ByWay RowsBy { get; }
        protected abstract ModeReportGeneration ModeFor(ByWay entity);
        protected abstract T ToRow(DocumentMovent item, int number);

        /// <summary>
        /// Title of the workbook, headers of the columns before the five amounts and their values.
        /// </summary>
        protected abstract string ExportTitle { get; }
        protected abstract string[] ColumnHeaders { get; }
        protected abstract object[] RowCells(T row);
        #endregion

        #region Methods
        public bool DgvIsEmptyOrNull() => Rows == null || Rows.Count == 0;

        /// <summary>
        /// The father's filter is cloned, so narrowing it to this tab's query leaves the other tab's
        /// filter as it is. The margin total is the utility over sales minus discount.
        /// </summary>
        private async void LoadData()
        {
            VisibilityProgress = Visibility.Visible;
            try
            {
                FilterReport filter = (FilterReport)Father.Filter.Clone();
                filter.TypeReportValue = TypeReportFor(Father.AboutEntity);
                ModeReportGeneration mode = ModeFor(Father.AboutEntity);

                List<DocumentMovent> list = await Task.Run(() => DocumentRepository.GetDocument(filter, RuntimeEnvironment.LevelUser, CancelTokenGlobal.Token));
                UseMovementRecordsProcessor processor = new UseMovementRecordsProcessor();
                await Task.Run(() => list.ForEach(item =>
                {
                    item.AjustInCurrencyIfRequire();
                    processor.AggregationByWay(processor.TransformItemByWay(filter, item, mode, RowsBy), mode, RowsBy);
                }));

                int number = 1;
                Rows = processor.DocumentMovementsOut.Select(item => ToRow(item, number++)).ToList();

                double net = Rows.Sum(x => x.SalesAmount) - Rows.Sum(x => x.Discount);
                TotalCost = Rows.Sum(x => x.AmountCost);
                TotalUtility = Rows.Sum(x => x.Utility);
                TotalMargin = net != 0 ? Math.Round(TotalUtility / net, 4) : 0;
            }
            catch (Exception ex)
            {
                Configuracion.GuardarError($"TrowIn: {GetType().Name}.LoadData\tErrorMessage:{ex}");
                MessageBox.Show("No fue posible consultar las operaciones \n" + ex.Message, "Detalle de operaciones", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                VisibilityProgress = Visibility.Collapsed;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public async Task ExecuteExportExcelAsync()
        {
            _isExecutingExportExcel = true;
            CommandManager.InvalidateRequerySuggested();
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
                    FileName = $"{ExportTitle.Replace(' ', '_')}_{Father.EntityDescription?.Code}_{Father.InitialDate:dd-MM-yyyy}_al_{Father.FinalDate:dd-MM-yyyy}"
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

                VisibilityProgress = Visibility.Visible;
                await Task.Run(() => CreateExcel(dialogSave.FileName));
                Process.Start(dialogSave.FileName);
            }
            catch (Exception ex)
            {
                Configuracion.GuardarError($"{ex}");
                MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo \n" +
                 ex.Message, "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                VisibilityProgress = Visibility.Collapsed;
                _isExecutingExportExcel = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// One sheet: report header, column headers on row 7, the rows from row 8 and, one row below
        /// them, SUBTOTAL(9) of the money columns (it follows the autofilter) and the margin of
        /// those totals. Cost, utility and margin are written only with sales-utility access.
        /// </summary>
        private void CreateExcel(string filename)
        {
            List<T> rows = Rows;
            bool utility = RuntimeEnvironment.SalesUtilityAccess;
            int lead = ColumnHeaders.Length, columns = lead + (utility ? 5 : 2), lastMoney = utility ? lead + 4 : columns, initRow = 8, lastRow = initRow + rows.Count - 1, rowTotal = lastRow + 2;
            string L(int column) => UtilitiesForExcel.GetExcelColumnName(column);

            object[,] data = new object[rows.Count, columns];
            for (int i = 0; i < rows.Count; i++)
            {
                object[] cells = RowCells(rows[i]);
                for (int c = 0; c < lead; c++) data[i, c] = cells[c];
                data[i, lead] = rows[i].SalesAmount;
                data[i, lead + 1] = rows[i].Discount;
                if (!utility) continue;
                data[i, lead + 2] = rows[i].AmountCost;
                data[i, lead + 3] = rows[i].Utility;
                data[i, lead + 4] = rows[i].Margin;
            }

            Excel.Application app = new Excel.Application();
            Excel.Workbook wb = app.Workbooks.Add();
            Excel.Worksheet ws = (Excel.Worksheet)wb.Worksheets[1];

            Headers.HeaderExportWorksheetBy(new ParamsHeaderExportWorksheet
            {
                Workbook = wb,
                Worksheet = ws,
                FirstColumn = 1,
                LastColumn = (uint)columns,
                SystemName = RuntimeEnvironment.SystemName,
                SystemVersion = RuntimeEnvironment.Version,
                DTGeneration = DateTime.Now,
                Company = Properties.Settings.Default.CompanyName,
                ExportTitle = ExportTitle,
                DescriptionLabel1 = $"{Father.InitialDate:dd/MM/yyyy} Al {Father.FinalDate:dd/MM/yyyy}",
                DescriptionLabel2 = $"{Father.HintName}: {Father.EntityDescription?.Code} {Father.EntityDescription?.Name}"
            });
            Headers.HeaderColumnsWorksheetBy(new ParamsHeaderColumnsWorksheet
            {
                Workbook = wb,
                Worksheet = ws,
                ColumnHeaders = ColumnHeaders.Concat(new[] { "Importe Ventas", "Descuento", "Importe de costo", "Utilidad", "Margen" }.Take(columns - lead)).ToArray<object>(),
                Row = (uint)(initRow - 1),
                LeftColumn = 1,
                IsWithAutoFilter = true,
                InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                FontColor = RuntimeEnvironment.FontColorHeaders
            });

            Excel.Range range = ws.Range[$"A{initRow}:{L(columns)}{lastRow}"];
            range.Value = data;
            UtilitiesForExcel.RangeLineBorder(range);
            UtilitiesForExcel.RangeNumberFormatCurrency(ws.Range[$"{L(lead + 1)}{initRow}:{L(lastMoney)}{rowTotal}"]);

            ws.Range[$"{L(lead)}{rowTotal}"].Value = "Total";
            for (int c = lead + 1; c <= lastMoney; c++)
                ws.Range[$"{L(c)}{rowTotal}"].Value = $"=SUBTOTAL(9,{L(c)}{initRow}:{L(c)}{lastRow})";
            if (utility)
            {
                ws.Range[$"{L(columns)}{initRow}:{L(columns)}{rowTotal}"].NumberFormat = "0.00%_);[Red](0.00%)";
                ws.Range[$"{L(columns)}{rowTotal}"].Value = $"=IFERROR({L(lead + 4)}{rowTotal}/({L(lead + 1)}{rowTotal}-{L(lead + 2)}{rowTotal}),0)";
            }
            UtilitiesForExcel.RangeFontBold(ws.Range[$"{L(lead)}{rowTotal}:{L(columns)}{rowTotal}"]);

            ws.Columns.AutoFit();
            UtilitiesForExcel.SaveWorkbookAndQuitApplication(app, wb, filename);
        }
        #endregion
    }
}
