/*
 * Loads the sales documents behind a chart point and exports them to Excel. The filtered
 * constructor sets the title and starts LoadData. LoadData fetches the movements on a worker
 * thread, folds them into one numbered row per document and fills the totals; until it finishes,
 * Documents is empty and CanExportExcel is false. ExecuteExportExcel asks for a file, runs
 * CreateExcel on a worker thread and reports progress through ValueProgress. Both paths share the
 * progress and cursor properties, and each calls CommandManager.InvalidateRequerySuggested so the
 * export button rechecks CanExportExcel.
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

namespace Tablero_Comercial.UI.Documents
{
    /// <summary>
    /// Documents behind a point of the sales charts: the sales documents of the filter (a day or
    /// month of the VCU chart, or one product of the top-products chart), each summarized with its
    /// sale, discount, cost, utility and margin, the totals of the rows and their export to Excel
    /// when the user may export.
    /// </summary>
    internal class DocumentsViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// Starts as an empty list so the grid, the sums and CanExportExcel work before LoadData
        /// replaces it; the setter notifies only Documents, so the totals are set separately.
        /// </summary>
        private List<DocumentUtility> _documents = new List<DocumentUtility>();
        public List<DocumentUtility> Documents
        {
            get => _documents;
            set { _documents = value; OnPropertyChanged(nameof(Documents)); }
        }

        private string _title = string.Empty;
        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(nameof(Title)); }
        }

        /// <summary>
        /// The totals of the current Documents are all set together at the end of LoadData; these
        /// setters only notify.
        /// </summary>
        private double _salesAmount;
        public double SalesAmount { get => _salesAmount; set { _salesAmount = value; OnPropertyChanged(nameof(SalesAmount)); } }

        private double _discount;
        public double Discount { get => _discount; set { _discount = value; OnPropertyChanged(nameof(Discount)); } }

        private double _amountCost;
        public double AmountCost { get => _amountCost; set { _amountCost = value; OnPropertyChanged(nameof(AmountCost)); } }

        private double _utility;
        public double Utility { get => _utility; set { _utility = value; OnPropertyChanged(nameof(Utility)); } }

        private double _margin;
        public double Margin { get => _margin; set { _margin = value; OnPropertyChanged(nameof(Margin)); } }

        /// <summary>
        /// Cost, utility and margin totals show only with sales-utility access, like their grid
        /// columns.
        /// </summary>
        public Visibility VisibilityUtility => RuntimeEnvironment.SalesUtilityAccess ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Progress bar state is shared by the load, which is indeterminate, and the export, which
        /// is determinate from 0 to 1 through ValueProgress.
        /// </summary>
        private Visibility _visibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress { get => _visibilityProgress; set { _visibilityProgress = value; OnPropertyChanged(nameof(VisibilityProgress)); } }

        private bool _isIndeterminate;
        public bool IsIndeterminate { get => _isIndeterminate; set { _isIndeterminate = value; OnPropertyChanged(nameof(IsIndeterminate)); } }

        private double _valueProgress;
        public double ValueProgress { get => _valueProgress; set { _valueProgress = value; OnPropertyChanged(nameof(ValueProgress)); } }

        /// <summary>
        /// Set once by the filtered constructor; with only the parameterless constructor it stays
        /// false, so export stays disabled.
        /// </summary>
        public bool Permission_Excel { get; private set; }

        public ICommand ExportExcelCommand { get; }
        #endregion

        #region Fields
        /// <summary>
        /// Filter drives the repository query in LoadData and the header labels in CreateExcel; it
        /// is null when only the parameterless constructor runs.
        /// </summary>
        private readonly FilterReport Filter;
        private readonly IDocumentRepository documentRepository = new DocumentRepository();
        private readonly CancellationTokenSource CancelTokenGlobal = new CancellationTokenSource();
        /// <summary>
        /// Read by CanExportExcel so a second export cannot start while one is running.
        /// </summary>
        private bool _isExporting;
        #endregion

        #region Constructors
        public DocumentsViewModel()
        {
            // The enabled state comes from CanExportExcel, which is rechecked when the load or the
            // export calls InvalidateRequerySuggested.
            ExportExcelCommand = new ViewModelCommand(ExecuteExportExcel, CanExportExcel);
        }

        /// <summary>
        /// The load starts at once and the constructor returns before the rows arrive.
        /// </summary>
        public DocumentsViewModel(FilterReport filter, bool permission_Excel) : this()
        {
            Filter = filter;
            Permission_Excel = permission_Excel;
            // The product title is provisional: LoadData replaces it with the code and name of the
            // product once movements arrive. Date titles use dd/MM/yyyy, whose slashes the export
            // later turns into hyphens.
            Title = filter.TypeReportValue == TypeReport.DocumentProduct
                ? "Documentos del producto"
                : $"Documentos del {filter.InitialDate:dd/MM/yyyy} al {filter.FinalDate:dd/MM/yyyy}";
            LoadData();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Queries the movements of the filter and sums them by document, the way the profit per
        /// document report does; rows are numbered 1..n in the order of the query.
        /// </summary>
        private async void LoadData()
        {
            // The wait cursor and the indeterminate bar stay until the end of the method, while
            // the query and the aggregation run off the UI thread.
            Mouse.OverrideCursor = Cursors.Wait;
            IsIndeterminate = true;
            VisibilityProgress = Visibility.Visible;
            // A null result becomes an empty list, so no documents give zero rows and zero totals
            // instead of failing in the loops and sums below.
            List<DocumentMovent> movements = await Task.Run(() => documentRepository.GetDocument(Filter, RuntimeEnvironment.LevelUser, CancelTokenGlobal.Token)) ?? new List<DocumentMovent>();
            // The product of the movements names the title when the documents are of one product.
            if (Filter.TypeReportValue == TypeReport.DocumentProduct && movements.Any())
                Title = $"Documentos del producto {movements[0].CodeProduct} {movements[0].NameProduct}";
            // One processor collects every movement, so movements of the same document end up in a
            // single entry of DocumentMovementsOut.
            var processor = new UseMovementRecordsProcessor();
            await Task.Run(() =>
            {
                foreach (DocumentMovent item in movements)
                {
                    item.AjustInCurrencyIfRequire();
                    // Transformation and aggregation both use summarized mode and ByWay.Document,
                    // which groups the movements by document.
                    processor.AggregationByWay(processor.TransformItemByWay(Filter, item, ModeReportGeneration.summarized, ByWay.Document), ModeReportGeneration.summarized, ByWay.Document);
                }
            });
            // Numbers follow the order of DocumentMovementsOut, starting at 1: the third document
            // gets 3.
            int number = 1;
            Documents = processor.DocumentMovementsOut.Select(item =>
            {
                DocumentUtility document = item.ToDocumentUtility();
                document.Number = number++;
                return document;
            }).ToList();
            SalesAmount = Documents.Sum(x => x.SalesAmount);
            Discount = Documents.Sum(x => x.Discount);
            AmountCost = Documents.Sum(x => x.AmountCost);
            // Utility feeds the margin below. Sales of 1000, a discount of 100 and a utility of
            // 225 give 225 / 900 = 0.25; when sales equal the discount, the margin is 0 rather
            // than a division by zero.
            Utility = Documents.Sum(x => x.Utility);
            // The margin is utility over net sales of the totals, not an average of the rows.
            Margin = SalesAmount - Discount != 0 ? Math.Round(Utility / (SalesAmount - Discount), 4) : 0;
            // After the load state is reset, InvalidateRequerySuggested makes the export button
            // reread Documents.
            VisibilityProgress = Visibility.Collapsed;
            IsIndeterminate = false;
            CommandManager.InvalidateRequerySuggested();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Export needs the permission, at least one loaded document and no export in progress; the
        /// null check on Documents guards a null list.
        /// </summary>
        private bool CanExportExcel(object obj) => Permission_Excel && Documents?.Any() == true && !_isExporting;

        /// <summary>
        /// Asks for the .xlsx file under the company's "Reportes Tablero" folder, writes the rows
        /// and offers to open it.
        /// </summary>
        private async void ExecuteExportExcel(object obj)
        {
            // Setting the flag and requerying before the first await disables the command at once,
            // so a second click cannot start another export.
            _isExporting = true;
            CommandManager.InvalidateRequerySuggested();
            try
            {
                // CompanyRoute is used as a plain prefix; the folder is created when missing so
                // the dialog can open in it.
                string folder = Properties.Settings.Default.CompanyRoute + @"\Reportes Tablero";
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                // The proposed name is the title with spaces and slashes turned into hyphens, so
                // "Documentos del producto" becomes "Documentos-del-producto" and dates lose the
                // slashes that file names cannot hold.
                var dialogSave = new SaveFileDialog
                {
                    InitialDirectory = folder,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = $"{Title.Replace(' ', '-').Replace('/', '-')}"
                };
                // Returning here still runs the finally block, which resets progress, the cursor
                // and _isExporting.
                if (dialogSave.ShowDialog() != true) return;
                if (File.Exists(dialogSave.FileName))
                {
                    // An existing file is deleted only when ArchivoAbierto does not report it
                    // open; otherwise the user is told and the export stops.
                    if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                    {
                        MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    File.Delete(dialogSave.FileName);
                }
                Mouse.OverrideCursor = Cursors.Wait;
                VisibilityProgress = Visibility.Visible;
                // CreateExcel runs on a worker thread with the Documents list as it stands at this
                // moment.
                await Task.Run(() => CreateExcel(dialogSave.FileName, Documents));
                if (MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Process.Start(dialogSave.FileName);
            }
            catch (Exception e)
            {
                // A failure in the folder, the dialog, the deletion or the workbook is logged and
                // shown, and the finally block then restores the state.
                Configuracion.GuardarError("TrowIn: DocumentsViewModel.ExecuteExportExcel\tErrorMessage:" + e.Message);
                MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo", "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                VisibilityProgress = Visibility.Collapsed;
                // ValueProgress goes back to 0 so the next export starts empty.
                ValueProgress = 0;
                Mouse.OverrideCursor = null;
                _isExporting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Report header in rows 1 to 5, column titles in row 7 and one row per document from row
        /// 8. Cost, utility and margin are written only with sales-utility access.
        /// </summary>
        private void CreateExcel(string filename, List<DocumentUtility> list)
        {
            // There are always ten columns; the three utility columns are added only with
            // sales-utility access, making 13.
            var headers = new List<object> { "#", "Serie", "Folio", "Fecha", "Código", "Razón Social", "Código", "Agente", "Importe Ventas", "Descuento" };
            if (RuntimeEnvironment.SalesUtilityAccess)
                headers.AddRange(new object[] { "Importe de costo", "Utilidad", "Margen" });
            // A new Excel instance and workbook, handed at the end to
            // SaveWorkbookAndQuitApplication with the chosen path.
            var app = new Excel.Application();
            Excel.Workbook wb = app.Workbooks.Add(Type.Missing);
            var ws = (Excel.Worksheet)wb.Worksheets[1];
            new ParamsHeaderExportWorksheet
            {
                // LastColumn is the header count, 10 or 13, so the report header covers the same
                // width as the table.
                Workbook = wb,
                Worksheet = ws,
                FirstColumn = 1,
                LastColumn = (uint)headers.Count,
                SystemName = RuntimeEnvironment.SystemName,
                SystemVersion = RuntimeEnvironment.Version,
                DTGeneration = DateTime.Now,
                Company = Properties.Settings.Default.CompanyName,
                ExportTitle = Title,
                DescriptionLabel1 = $"{Filter.InitialDate:dd/MM/yyyy} Al {Filter.FinalDate:dd/MM/yyyy}",
                DescriptionLabel2 = "Documento Modelo: " + Filter.ModelName
            }.HeaderExportWorksheetBy();
            new ParamsHeaderColumnsWorksheet
            {
                Workbook = wb,
                Worksheet = ws,
                ColumnHeaders = headers.ToArray(),
                Row = 7,
                LeftColumn = 1,
                IsWithAutoFilter = true,
                InteriorCellColor = RuntimeEnvironment.InteriorColorHeaders,
                FontColor = RuntimeEnvironment.FontColorHeaders
            }.HeaderColumnsWorksheetBy();
            // One object array holds the whole table, so the cells are written with a single Range
            // assignment instead of one call per cell.
            var values = new object[list.Count, headers.Count];
            for (int i = 0; i < list.Count; i++)
            {
                DocumentUtility item = list[i];
                // Every row holds all 13 values, but only the first headers.Count are copied, so
                // without sales-utility access cost, utility and margin never reach the sheet. The
                // date is written as a DATE formula built from year, month and day, so Excel
                // stores it as a date.
                object[] row = { item.Number, item.Serie ?? "", item.Invoice.ToString().NormaliceTextCodesForExcel(), string.Format("=DATE({0:yyyy,MM,dd})", item.Date),
                    item.CodeCustumer.NormaliceTextCodesForExcel(), item.NameCustumer ?? "", item.CodeAgent.NormaliceTextCodesForExcel(), item.NameAgent ?? "",
                    item.SalesAmount, item.Discount, item.AmountCost, item.Utility, item.Margin };
                for (int j = 0; j < headers.Count; j++)
                    values[i, j] = row[j];
                // The loop runs on a worker thread, so the progress is set through the dispatcher;
                // the third of 8 rows gives 3/8 = 0.375, rounded to 0.38.
                Application.Current.Dispatcher.Invoke(() => ValueProgress = Math.Round((double)(i + 1) / list.Count, 2, MidpointRounding.AwayFromZero));
            }
            // Data starts at A8, under the titles of row 7, and ends at row 7 + count, so 5
            // documents fill rows 8 to 12 up to the column of the last header.
            ws.Range[$"A8", $"{UtilitiesForExcel.GetExcelColumnName(headers.Count)}{7 + list.Count}"].Value = values;
            ws.Range["I8", $"{UtilitiesForExcel.GetExcelColumnName(Math.Min(headers.Count, 12))}{7 + list.Count}"].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
            ws.Columns.AutoFit();
            app.SaveWorkbookAndQuitApplication(wb, filename);
        }
        #endregion
    }
}
