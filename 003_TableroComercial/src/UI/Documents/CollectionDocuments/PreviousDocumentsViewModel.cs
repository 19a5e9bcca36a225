/*
 * Shows the payments received during the filter's period for documents that fell due before it.
 * The constructor that takes a filter stores it, copies its dates and starts LoadData, which
 * queries the rows on a worker thread, converts their currency, numbers them from 1 and sums the
 * Total, Payment and Outstanding figures. ExecuteReportCommand is enabled only with the Excel
 * permission, at least one row and no export running. The _isExecutingExportExcel flag, together
 * with CommandManager.InvalidateRequerySuggested, keeps the command disabled from the start of an
 * export until its finally block. The export copies the rows, builds the workbook through
 * SpreadSheet off the UI thread, then offers to open the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Documents.CollectionDocuments
{
    /// <summary>
    /// Payments received during the period of the filter for documents that fell due before it
    /// (the "Recuperado durante el período de periodos anteriores" bar): one row per payment, with
    /// the totals of the rows and their export to Excel.
    /// </summary>
    internal class PreviousDocumentsViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// Starts empty rather than null, so CanExecuteReport and the view see no rows until
        /// LoadData replaces the collection.
        /// </summary>
        private ObservableCollection<PendingBalanceDocument> _PendingBalance = new ObservableCollection<PendingBalanceDocument>();
        public ObservableCollection<PendingBalanceDocument> PendingBalance
        {
            get => _PendingBalance;
            set { _PendingBalance = value; OnPropertyChanged(nameof(PendingBalance)); }
        }

        /// <summary>
        /// The period dates are copied from the filter and used in the file name and in the sheet's
        /// subtitle.
        /// </summary>
        private DateTime _InitialDate;
        public DateTime InitialDate { get => _InitialDate; set { _InitialDate = value; OnPropertyChanged(nameof(InitialDate)); } }

        private DateTime _FinalDate;
        public DateTime FinalDate { get => _FinalDate; set { _FinalDate = value; OnPropertyChanged(nameof(FinalDate)); } }

        private double _Total;
        public double Total { get => _Total; set { _Total = value; OnPropertyChanged(nameof(Total)); } }

        private double _Payment;
        /// <summary>
        /// Sum of the payments of the rows: the amount the chart bar shows.
        /// </summary>
        public double Payment { get => _Payment; set { _Payment = value; OnPropertyChanged(nameof(Payment)); } }

        private double _Outstanding;
        public double Outstanding { get => _Outstanding; set { _Outstanding = value; OnPropertyChanged(nameof(Outstanding)); } }

        private Visibility _VisibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress { get => _VisibilityProgress; set { _VisibilityProgress = value; OnPropertyChanged(nameof(VisibilityProgress)); } }

        /// <summary>
        /// Set together with VisibilityProgress, so the progress bar runs as indeterminate while a
        /// query or an export is in progress.
        /// </summary>
        private bool _IsIndeterminate;
        public bool IsIndeterminate { get => _IsIndeterminate; set { _IsIndeterminate = value; OnPropertyChanged(nameof(IsIndeterminate)); } }

        public bool Permission_Excel { get; private set; }

        public ICommand ExecuteReportCommand { get; }
        #endregion

        #region Fields
        /// <summary>
        /// Assigned only by the filter constructor. The parameterless constructor leaves it null
        /// and never calls LoadData.
        /// </summary>
        private readonly FilterCollectionIndicator FilterCollectionIndicator;
        private readonly IDocumentRepository documentRepository = new DocumentRepository();
        private CancellationTokenSource CancelTokenGlobal = new CancellationTokenSource();
        private bool _isExecutingExportExcel;
        #endregion

        #region Constructors
        public PreviousDocumentsViewModel()
        {
            // Only the command is wired here; the filter constructor chains to this one before
            // loading.
            ExecuteReportCommand = new ViewModelCommand(ExecuteExportExcel, CanExecuteReport);
        }

        /// <summary>
        /// Loads the payments of the filter at once; the command stays disabled until rows arrive.
        /// </summary>
        public PreviousDocumentsViewModel(FilterCollectionIndicator filter, bool permission_Excel) : this()
        {
            FilterCollectionIndicator = filter;
            Permission_Excel = permission_Excel;
            InitialDate = filter.InitialDate;
            FinalDate = filter.FinalDate;
            LoadData();
        }
        #endregion

        #region Methods
        private async void LoadData()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            IsIndeterminate = true;
            VisibilityProgress = Visibility.Visible;
            // The query runs on the thread pool. The await resumes on the UI thread, where the
            // bound collection and totals are then set.
            List<PendingBalanceDocument> payments = await Task.Run(() => documentRepository.GetDocumentsCollectionPreviousPeriod(FilterCollectionIndicator, CancelTokenGlobal.Token));
            // The counter is captured by the Select lambda, and the ObservableCollection
            // constructor enumerates it once, so rows are numbered 1, 2, 3… in query order. A null
            // result becomes an empty collection, which gives totals of 0.
            var count = 1;
            // Amounts in another currency are brought to the system currency before they are
            // numbered and added up, as the chart does with the same rows.
            PendingBalance = new ObservableCollection<PendingBalanceDocument>((payments ?? new List<PendingBalanceDocument>()).Select(x =>
            {
                x.ModifyImportsIfRequireAlterCurrency();
                x.Number = count++;
                return x;
            }));
            // The totals are summed after the currency adjustment, so they match the converted row
            // values.
            Total = PendingBalance.Sum(x => x.TOTAL);
            Payment = PendingBalance.Sum(x => x.Payment);
            Outstanding = PendingBalance.Sum(x => x.Outstanding);
            VisibilityProgress = Visibility.Collapsed;
            IsIndeterminate = false;
            // Makes WPF ask CanExecuteReport again now that rows may exist. Without this call, the
            // button could stay disabled until the next user input.
            CommandManager.InvalidateRequerySuggested();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// The `?.Any() == true` test treats a null collection like an empty one.
        /// </summary>
        private bool CanExecuteReport(object obj) => Permission_Excel && PendingBalance?.Any() == true && !_isExecutingExportExcel;

        /// <summary>
        /// Asks for the .xlsx file under the company's "Reportes Tablero" folder, writes the rows
        /// in it and offers to open it.
        /// </summary>
        private async void ExecuteExportExcel(object obj)
        {
            // The flag is raised before the dialog opens, so a second click cannot start a
            // parallel export while the first one is waiting for a file name.
            _isExecutingExportExcel = true;
            CommandManager.InvalidateRequerySuggested();
            try
            {
                var routeDefaultSaveExcel = string.Format(@"{0}\Reportes Tablero", Settings.Default.CompanyRoute);
                if (!Directory.Exists(routeDefaultSaveExcel)) Directory.CreateDirectory(routeDefaultSaveExcel);
                var dialogSave = new SaveFileDialog
                {
                    InitialDirectory = routeDefaultSaveExcel,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = string.Format("Cobranza-de-periodos-anteriores_Período-especificado_{0:dd-MM-yyyy}_a_{1:dd-MM-yyyy}", InitialDate, FinalDate),
                };
                // ShowDialog returns a nullable bool, and cancelling gives false. The early return
                // still runs the finally block, which clears the flag.
                if (dialogSave.ShowDialog() != true) return;
                if (File.Exists(dialogSave.FileName))
                {
                    // An existing file is deleted only when it is not open; an open file stops the
                    // export with a message.
                    if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                    {
                        MessageBox.Show("No se puede generar Documento Excel de exportación de Detalle de Documento, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel Detalle", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    File.Delete(dialogSave.FileName);
                }
                Mouse.OverrideCursor = Cursors.Wait;
                IsIndeterminate = true;
                VisibilityProgress = Visibility.Visible;
                // The rows are copied to a plain list, so the worker thread never reads the
                // ObservableCollection that the UI binds.
                List<PendingBalanceDocument> rows = PendingBalance.ToList();
                // Any exception thrown by CreateExcel, including the one it rethrows, resurfaces
                // at this await and is handled by the catch below.
                await Task.Run(() => CreateExcel(dialogSave.FileName, rows));
                if (MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Process.Start(dialogSave.FileName);
            }
            catch (Exception e)
            {
                Configuracion.GuardarError("TrowIn: PreviousDocumentsViewModel.ExecuteExportExcel\tErrorMessage:" + e.Message);
                MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo", "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every path, including both early returns, so the cursor, the progress
                // bar and the command state always recover.
                VisibilityProgress = Visibility.Collapsed;
                IsIndeterminate = false;
                Mouse.OverrideCursor = null;
                _isExecutingExportExcel = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Title block and headers through SpreadSheet, then the rows under the header row. Dates
        /// go as =DATE() formulas and codes as text, like the other collection exports; the last
        /// four columns are money.
        /// </summary>
        private void CreateExcel(string filename, List<PendingBalanceDocument> rows)
        {
            var headers = new[] { "#", "Código", "Cliente", "Fecha", "Serie", "Folio", "Vencimiento", "Total", "Pagado antes", "Abono", "Pendiente" };
            var spreadSheet = new SpreadSheet();
            try
            {
            // Returns the row of the column headers, and the data starts on the row below it. For
            // example, with a header row of 5 and 3 rows, the data fills rows 6 to 8.
            int headerRow = spreadSheet.CreateReportPeriodHeaderPrevious("Documentos de períodos anteriores cobrados en el período", headers,
                $"Período especificado: {InitialDate:dd/MM/yyyy} a {FinalDate:dd/MM/yyyy}");
            var values = new object[rows.Count, headers.Length];
            for (int i = 0; i < rows.Count; i++)
            {
                values[i, 0] = rows[i].Number;
                values[i, 1] = rows[i].CodeCustomer.NormaliceTextCodesForExcel();
                values[i, 2] = rows[i].NameCustomer;
                // The date is written as a DATE formula built from the year, month and day, so
                // Excel stores a real date whatever the locale.
                values[i, 3] = string.Format("=DATE({0:yyyy,MM,dd})", rows[i].Date);
                values[i, 4] = rows[i].Serie;
                values[i, 5] = rows[i].Invoice.ToString().NormaliceTextCodesForExcel();
                values[i, 6] = string.Format("=DATE({0:yyyy,MM,dd})", rows[i].ExpirationDate);
                values[i, 7] = rows[i].TOTAL;
                values[i, 8] = rows[i].PaymentBeforeCalculate;
                values[i, 9] = rows[i].Payment;
                values[i, 10] = rows[i].Outstanding;
            }
            // The last data row equals headerRow plus the row count, because the first data row is
            // headerRow + 1.
            int lastRow = headerRow + rows.Count;
            spreadSheet.Excel.Range[spreadSheet.ExcelRange(headerRow + 1, 1), spreadSheet.ExcelRange(lastRow, headers.Length)].Value = values;
            // Columns 8 to 11 (Total, Pagado antes, Abono and Pendiente) get a currency format,
            // with negative values shown in red inside parentheses.
            spreadSheet.Excel.Range[spreadSheet.ExcelRange(headerRow + 1, 8), spreadSheet.ExcelRange(lastRow, headers.Length)].NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
            spreadSheet.SaveAndCloseSheet(filename);
            }
            catch (Exception)
            {
                // A failed build or save still closes the workbook and quits Excel, so no hidden
                // Excel process is left running.
                try { spreadSheet.WorkBook.Close(false); } catch (Exception) { }
                try { spreadSheet.Excel.Quit(); } catch (Exception) { }
                // Rethrows with the original stack, so ExecuteExportExcel logs the error and shows
                // its message after the cleanup.
                throw;
            }
        }
        #endregion
    }
}
