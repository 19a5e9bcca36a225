/*
 * Loads the pending-balance documents for a filter's period, numbers them, sums their amounts and,
 * on command, exports them to a new Excel workbook through COM interop. A constructor given a
 * non-null filter starts LoadData, which fetches rows on a worker task, replaces PendingBalance
 * and then runs LoadCalculations to derive Total, Outstanding and Payment. ExecuteReportCommand is
 * enabled only with export permission, at least one row and no export already running.
 * ExecuteExportExcel asks for a path, clears any existing file and awaits CreateExcel, which
 * writes a title block through ExcelAddHeaders and then all rows in one array assignment. The
 * progress properties are shared by the export methods and are reset in ExecuteExportExcel's
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;
using Microsoft.Office.Interop.Excel;
using System.Drawing;

namespace Tablero_Comercial.UI.Documents.CollectionDocuments
{
    /// <summary>
    /// Every setter below raises OnPropertyChanged from ViewModelBase so bound controls refresh;
    /// most setters skip notification when the value is unchanged.
    /// </summary>
    internal class PeriodDocumentsViewModel : ViewModelBase
    {

        /// <summary>
        /// LoadData replaces the whole collection rather than editing it, so bindings see one
        /// change per load; the equality test compares references.
        /// </summary>
        public ObservableCollection<PendingBalanceDocument> PendingBalance
        {
            get => _PendingBalance;
            set { if (value == _PendingBalance) return; _PendingBalance = value; OnPropertyChanged(nameof(PendingBalance)); }
        }

        /// <summary>
        /// During export this is the fraction of rows copied, rounded to two decimals (3 of 7 rows
        /// gives 0.43); it returns to 0 when the export ends.
        /// </summary>
        public double ValueProgress
        {
            get { return _ValueProgress; }
            set { _ValueProgress = value; OnPropertyChanged(nameof(ValueProgress)); }
        }

        public Visibility VisibilityProgress {
            get => _VisibilityProgress;
            set { _VisibilityProgress = value; OnPropertyChanged(nameof(VisibilityProgress)); }
        }

        /// <summary>
        /// True while Excel starts and while the array is written to the sheet, false while rows
        /// are copied and a real fraction is available.
        /// </summary>
        public bool IsIndeterminate
        {
            get => _IsIndeterminate; set { _IsIndeterminate = value; OnPropertyChanged(nameof(IsIndeterminate)); }
        }

        /// <summary>
        /// Copied from the filter at construction; ExcelAddHeaders prints these values in the
        /// period row of the sheet.
        /// </summary>
        public DateTime InitialDate { get => _InitialDate;
            set { if (value == _InitialDate) return; _InitialDate = value;OnPropertyChanged(nameof(InitialDate));} }

        public DateTime FinalDate { get => _FinalDate;
            set { if (value == _FinalDate) return; _FinalDate = value;OnPropertyChanged(nameof(FinalDate));} }

        /// <summary>
        /// Set only by LoadCalculations after each load.
        /// </summary>
        public Double Total { get => _Total;
            set { if (value == _Total) return; _Total = value; OnPropertyChanged(nameof(Total)); } }
        public Double Outstanding { get => _outstanding;
            set { if (value == _outstanding) return;  _outstanding = value; OnPropertyChanged(nameof(Outstanding)); } }
        public Double  Payment { get => _Payment;
            set { if (value == _Payment) return; _Payment = value; OnPropertyChanged(nameof(Payment)); } }

        /// <summary>
        /// Only the two-argument constructor sets this, so an instance built with the parameterless
        /// constructor keeps it false and the command stays disabled.
        /// </summary>
        public bool Permission_Excel { get; private set; }

        /// <summary>
        /// Created in the parameterless constructor, which the other constructor chains to, so
        /// every instance has it.
        /// </summary>
        public ICommand ExecuteReportCommand { get; }

        //Private
        private ObservableCollection<PendingBalanceDocument> _PendingBalance = new ObservableCollection<PendingBalanceDocument>();

        private double _ValueProgress;
        private bool _IsIndeterminate;
        private Visibility _VisibilityProgress = Visibility.Collapsed;
        private DateTime _InitialDate;
        private DateTime _FinalDate;
        private Double _Total;
        private Double _outstanding;
        private double _Payment;
        /// <summary>
        /// Null when the parameterless constructor is used, and in that case LoadData is never
        /// started.
        /// </summary>
        private readonly FilterCollectionIndicator FilterCollectionIndicator;
        /// <summary>
        /// Blocks CanExecuteReport while an export is in progress so the command cannot start a
        /// second one.
        /// </summary>
        private bool _isExecutingExportExcel;

        //Construct
        public PeriodDocumentsViewModel()
        {
            ExecuteReportCommand = new ViewModelCommand(ExecuteExportExcel, CanExecuteReport);
        }
        public PeriodDocumentsViewModel(FilterCollectionIndicator filter, bool permission_Excel) : this()
        {
            FilterCollectionIndicator = filter;
            Permission_Excel = permission_Excel;
            // With a null filter both dates fall back to default(DateTime).
            InitialDate = FilterCollectionIndicator?.InitialDate ?? default;
            FinalDate = FilterCollectionIndicator?.FinalDate ?? default;
            // LoadData is async void, so the constructor returns before data arrives and
            // PendingBalance starts as its empty initial collection.
            if (FilterCollectionIndicator != null) LoadData();
        }

        //Repository
        protected CancellationTokenSource CancelTokenGlobal = new CancellationTokenSource();
        protected readonly IDocumentRepository documentRepository = new DocumentRepository();

        //Private
        private async void LoadData()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            List<PendingBalanceDocument> tracks = null;
            // The repository call runs on a worker task to keep the UI thread responsive; any
            // exception is caught inside, so tracks stays null and the steps below still run.
            await Task.Run(async () => {
                try
                {
                    tracks = await documentRepository.GetDocumentsCollectionPeriod(FilterCollectionIndicator, CancelTokenGlobal.Token);
                }
                catch (TaskCanceledException) { }
                catch (Exception ex)
                {
                    Configuracion.GuardarError("TrowIn: PeriodDocumentsViewModel.LoadData\tErrorMessage:" + ex.Message);
                }
            });
            // The lambda captures count and mutates each item; the ObservableCollection
            // constructor enumerates the query once in order, so three documents get Number 1, 2
            // and 3.
            var count = 1; 
            // A null or empty result gives an empty collection, so the sums in LoadCalculations
            // come out as zero.
            PendingBalance = tracks?.Any() == true
                ? new ObservableCollection<PendingBalanceDocument>(tracks.Select(x => { x.Number = count++; return x; }))
                : new ObservableCollection<PendingBalanceDocument>();
            LoadCalculations();
            // Replacing PendingBalance does not re-evaluate CanExecuteReport by itself, so WPF is
            // asked to requery the command.
            CommandManager.InvalidateRequerySuggested();
            Mouse.OverrideCursor = null;
        }
        private void LoadCalculations()
        {
            // Payment is derived, not summed: rows with TOTAL 100 and 50 and Outstanding 30 and 50
            // give Total 150, Outstanding 80, Payment 70.
            Total = PendingBalance.Sum(x => x.TOTAL);
            Outstanding = PendingBalance.Sum(x => x.Outstanding);
            Payment = Total - Outstanding;
        }
        private bool CanExecuteReport(object obj)
        {
            return Permission_Excel && PendingBalance?.Any() == true && !_isExecutingExportExcel;
        }
        private async void ExecuteExportExcel(object obj)
        {
            // Setting the flag and requerying right away disables the command before the first
            // await.
            _isExecutingExportExcel = true;
            CommandManager.InvalidateRequerySuggested();
            CancelTokenGlobal = new CancellationTokenSource();
            Mouse.OverrideCursor = Cursors.Wait;
            VisibilityProgress = Visibility.Visible;
            IsIndeterminate = true;
            try
            {
                // Default folder "Reportes Tablero" under Settings.Default.CompanyRoute, created
                // if missing so the dialog can open there.
                var routeDefaultSaveExcel = string.Format(@"{0}\Reportes Tablero",Settings.Default.CompanyRoute);
                if (!Directory.Exists(routeDefaultSaveExcel)) Directory.CreateDirectory(routeDefaultSaveExcel);

                FileDialog dialogSave = new SaveFileDialog
                {
                    InitialDirectory = routeDefaultSaveExcel,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = string.Format("Cobranza-en-el-período-de-período-especificado_Período-especificado_{0:dd-MM-yyyy}_a_{1:dd-MM-yyyy}", FilterCollectionIndicator.InitialDate, FilterCollectionIndicator.FinalDate),
                };
                // ShowDialog returns bool?; only a confirmed dialog enters the block.
                if ((bool)dialogSave.ShowDialog())
                {
                    // An existing target is deleted before CreateExcel saves; if ArchivoAbierto
                    // reports it open, the method returns early and the finally block still resets
                    // the progress state.
                    if (File.Exists(dialogSave.FileName))
                    {
                        if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                        {
                            MessageBox.Show(@"No se puede generar Documento Excel de exportación de Detalle de Documento, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel Detalle", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        File.Delete(dialogSave.FileName);
                    }

                    // ToList gives the worker task a snapshot instead of the bound collection.
                    if (await CreateExcel(dialogSave.FileName, PendingBalance.ToList(), CancelTokenGlobal))
                    {
                        var viewLoad = MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (viewLoad == MessageBoxResult.Yes)
                        {
                            // Process.Start with a file path opens it with the program associated
                            // with .xlsx.
                            Process.Start(dialogSave.FileName);

                        }
                    }
                }


            }
            catch (Exception e)
            {
                // The raw exception text is always shown; the log entry and the second message
                // appear only when the token was not cancelled.
                MessageBox.Show(e.Message);
                if(!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    Configuracion.GuardarError("TrowIn: PeriodDocumentsViewModel.ExecuteExportExcel\tErrorMessage:" + e.Message);
                    MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo", "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // Runs on every exit path, including the early return for an open file, and
                // re-enables the command.
                VisibilityProgress = Visibility.Collapsed;
                IsIndeterminate = false;
                ValueProgress = 0;
                Mouse.OverrideCursor = null;
                _isExecutingExportExcel = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }
        //Utilities

        protected Task<bool> CreateExcel(string filename, List<PendingBalanceDocument> list, CancellationTokenSource cancellationTokenSource)
        {
            // The delegate returns Task<bool>, so Task.Run unwraps it and an exception passed
            // through Task.FromException surfaces at the await in ExecuteExportExcel; the token is
            // checked only before the delegate starts.
            return Task.Run(() =>
            {
                Microsoft.Office.Interop.Excel.Application excel = null;
                Workbook workbook = null;
                Worksheet worksheet = null;
                try
                {
                    
                    if (IsIndeterminate) IsIndeterminate = true;
                    ValueProgress = 0;
                    VisibilityProgress = Visibility.Visible;
                    excel = new Microsoft.Office.Interop.Excel.Application();
                    workbook = excel.Workbooks.Add();
                    // Excel collections are 1-based, so index 1 is the first sheet of the new
                    // workbook.
                    worksheet = workbook.Worksheets[1];
                    var (headerslength, lenghtorder, positionrow, lastRow) = ExcelAddHeaders(worksheet);
                    // Rows are filled in memory and written with one Range.Value assignment,
                    // giving one COM write instead of one per cell.
                    var detailArr = new object[list.Count, headerslength];
                    IsIndeterminate = false;
                    var count = 0;
                    foreach (var item in list)
                    {

                        // Indexes 0 to 9 must stay in the same order as the header list in
                        // ExcelAddHeaders.
                        detailArr[count, 0] = item.Number;
                        detailArr[count, 1] = item.CodeCustomer.NormaliceTextCodesForExcel();
                        detailArr[count, 2] = item.NameCustomer;
                        // Dates are written as formulas of the form =DATE(yyyy,MM,dd) so Excel
                        // stores real date values instead of text.
                        detailArr[count, 3] = string.Format("=DATE({0:yyyy,MM,dd})", item.Date);
                        detailArr[count, 4] = item.Serie;
                        detailArr[count, 5] = item.Invoice.ToString().NormaliceTextCodesForExcel();
                        detailArr[count, 6] = string.Format("=DATE({0:yyyy,MM,dd})", item.ExpirationDate);
                        detailArr[count, 7] = item.TOTAL;
                        detailArr[count, 8] = item.Payment;
                        detailArr[count, 9] = item.Outstanding;
                        count++;
                        // The dispatcher is invoked only when the rounded value changes, so 1000
                        // rows cause about 100 UI updates rather than 1000.
                        var valueprogress = Math.Round((double)count / list.Count, 2, MidpointRounding.AwayFromZero);
                        if (ValueProgress != valueprogress)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() => ValueProgress = valueprogress);
                        }
                    }
                    list = null;
                    IsIndeterminate = true;
                    // With the header block, data begins on row 8 and spans detailArr.GetLength(0)
                    // rows across all header columns; CanExecuteReport ensures there is at least
                    // one row.
                    var range = (Range)worksheet.Range[$"A{positionrow}:{headerslength.GetExcelColumnName()}{positionrow + detailArr.GetLength(0) - 1}"];
                    if (range != null)
                    {
                        range.Value = detailArr;
                        range.Borders.LineStyle = XlLineStyle.xlContinuous;
                        Marshal.ReleaseComObject(range);
                    }
                    // Currency formatting covers the columns from Total (column 8) through the
                    // last header column, which hold Total, Recuperado and A Cobrar.
                    var rowsNumbers = (Range)worksheet.Range[$"{Tablero_Comercial.Domain.Utilities.UtilitiesForExcel.GetExcelColumnName(lenghtorder)}{positionrow}:{Tablero_Comercial.Domain.Utilities.UtilitiesForExcel.GetExcelColumnName(headerslength)}{positionrow + detailArr.GetLength(0) - 1}"];
                    if (rowsNumbers != null)
                    {
                        // Two decimals with thousands separators; negative amounts show in red
                        // inside parentheses.
                        rowsNumbers.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                        Marshal.ReleaseComObject(rowsNumbers);
                    }
                    detailArr = null;
                    // Layout steps have their own try so a COMException here does not abort saving
                    // the workbook.
                    try
                    {
                        worksheet.Columns.AutoFit();
                        // AutoFit first, then the customer name column is capped at 25 and the two
                        // date columns get a fixed width of 13.
                        if (worksheet.Columns[3].ColumnWidth > 25) worksheet.Columns[3].ColumnWidth = 25;
                        worksheet.Columns[4].ColumnWidth = 13;
                        worksheet.Columns[7].ColumnWidth = 13;
                        worksheet.Activate();
                        worksheet.Application.ActiveWindow.DisplayGridlines = false;
                        // SplitRow is lastRow - 1, which is 7, so freezing panes keeps the title
                        // rows and the header row visible while scrolling.
                        worksheet.Application.ActiveWindow.SplitRow = lastRow - 1;
                        worksheet.Application.ActiveWindow.FreezePanes = true;
                        UtilitiesForExcel.IncrementColumnWidth(ref worksheet, headerslength, headerslength - 2, 2);
                    }
                    catch(COMException) {}
                    // SaveAs writes the chosen path; ExecuteExportExcel has already deleted any
                    // earlier file there.
                    workbook.SaveAs(filename);
                    workbook.Close(true);
                    excel.Quit();

                    return Task.FromResult(true);
                }
                catch (Exception ex)
                {
                    // On failure the workbook is closed without saving and Excel is told to quit,
                    // each in its own try so a COM error there does not replace the original
                    // exception.
                    try { workbook?.Close(false); } catch (COMException) { }
                    try { excel?.Quit(); } catch (COMException) { }
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    // The COM references are released on every path, whether the export succeeded
                    // or failed.
                    if(worksheet != null) Marshal.ReleaseComObject(worksheet);
                    if(workbook != null) Marshal.ReleaseComObject(workbook);
                    if (excel != null) Marshal.ReleaseComObject(excel);
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);
        }

        /// <summary>
        /// Writes the title block and header row; for the ten headers here it returns headerslength
        /// 10, lenghtorder 8, positionrow 8 and lastRow 8.
        /// </summary>
        private (int headerslength, int lenghtorder , int positionrow, int lastRow) ExcelAddHeaders(Worksheet worksheet)
        {
            var headerslength = 0;
            var lenghtorder = 0;
            var lastRow = 0; 
            var headersArray = new List<object> { "#", "Código", "Cliente", "Fecha", "Serie", "Folio", "Vencimiento", };
            // Taken before "Total" is added, so it is Total's 1-based column: 7 fixed headers + 1
            // = 8.
            var findTotalColumn = headersArray.Count + 1;
            headersArray.Add("Total");
            headersArray.Add("Recuperado");
            headersArray.Add("A Cobrar");
            headerslength = headersArray.Count;
            var rowTitle = 1;
            string columnLetterHeaders = Tablero_Comercial.Domain.Utilities.UtilitiesForExcel.GetExcelColumnName(headerslength);
            // Row 1 holds the application name and version in merged A1:C1, left aligned, with the
            // current date as a =DATE formula in the last header column.
            var applicationRange = (Range)worksheet.Range[$"A{rowTitle}:C{rowTitle}", Type.Missing];
            if(applicationRange != null)
            {
                applicationRange.Merge(Type.Missing);
                applicationRange.Value = "Tablero Comercial v" + Tablero_Comercial.Domain.RuntimeEnvironment.Version; 
                applicationRange.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                applicationRange.Font.Bold = true;
                Marshal.ReleaseComObject(applicationRange);
            }
            var dateRange = (Range)worksheet.Range[$"{columnLetterHeaders}{rowTitle}", Type.Missing];
            if (dateRange != null)
            {
                dateRange.Value = string.Format("=DATE({0:yyyy,MM,dd})", DateTime.Now);
                Marshal.ReleaseComObject(dateRange);
            }
            rowTitle += 1;
            // Rows 2 to 5 are each merged across all header columns and hold the company name,
            // report title, subtitle and period.
            var companyRange = (Range)worksheet.Range[$"A{rowTitle}:{columnLetterHeaders}{rowTitle}", Type.Missing];
            if (companyRange != null)
            {
                companyRange.Merge(Type.Missing);
                companyRange.Value = Settings.Default.CompanyName;
                Marshal.ReleaseComObject(companyRange);
            }
            rowTitle++;
            var headTitle = (Range)worksheet.Range[$"A{rowTitle}:{columnLetterHeaders}{rowTitle}", Type.Missing];
            if (headTitle != null)
            {
                headTitle.Merge(Type.Missing);
                headTitle.Value = "Cobranza en el período de período especificado";
                Marshal.ReleaseComObject(headTitle);
            }
            rowTitle++;
            var headSubTitle = (Range)worksheet.Range[$"A{rowTitle}:{columnLetterHeaders}{rowTitle}", Type.Missing];
            if (headSubTitle != null)
            {
                headSubTitle.Merge(Type.Missing);
                headSubTitle.Value = "Documentos con vencimiento en el período especificado";
                Marshal.ReleaseComObject(headSubTitle);
            }
            rowTitle++;
            var periodSubTitle = (Range)worksheet.Range[$"A{rowTitle}:{columnLetterHeaders}{rowTitle}", Type.Missing];
            if (periodSubTitle != null)
            {
                periodSubTitle.Merge(Type.Missing);
                periodSubTitle.Value = $"Período especificado: {InitialDate:dd/MM/yyyy} a {FinalDate:dd/MM/yyyy}";
                Marshal.ReleaseComObject(periodSubTitle);
            }
            // Centers and bolds rows 2 to 5 together; row 1 keeps its left alignment.
            var detailTitle = (Range)worksheet.Range[$"A2:{columnLetterHeaders}{rowTitle}", Type.Missing];
            if (detailTitle != null)
            {
                detailTitle.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                detailTitle.Font.Bold = true;
            }
            // Skipping two rows leaves row 6 blank and puts the header row on row 7.
            rowTitle += 2;
            object[,] arrayDataHeaders = new object[1, headerslength];
            for (var i = 0; i < headerslength; i++)
            {
                arrayDataHeaders[0, i] = headersArray[i];
            }
            var range = (Range)worksheet.Range[$"A{rowTitle}:{arrayDataHeaders.GetLength(1).GetExcelColumnName()}{rowTitle}", Type.Missing];
            if (range != null)
            {
                // Header cells get a dark fill with bold white centered text, and AutoFilter adds
                // filter dropdowns on that row.
                range.Interior.Color = ColorTranslator.FromHtml("#343A89");
                range.Font.Color = System.Drawing.Color.White;
                range.Value = arrayDataHeaders;
                range.Font.Bold = true;
                range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                range.AutoFilter(1, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, true);
                Marshal.ReleaseComObject(range);
            }
            // Data starts on the row after the headers, row 8; lastRow carries the same value so
            // CreateExcel can place the frozen split above it.
            rowTitle += 1;
            lenghtorder = findTotalColumn;
            lastRow = rowTitle;
            return (headerslength, lenghtorder, positionrow: rowTitle, lastRow);
        }

    }
}
