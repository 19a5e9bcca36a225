/*
 * Backs the movements tab of a document detail view. It takes the movement list and document
 * totals from the parent DocumentDetailViewModel, sums each movement's sales, discount and cost
 * into bindable totals, and exports the list to an Excel workbook through COM interop. The export
 * command runs on the UI thread, asks for a file path, then awaits CreateExcel, which builds the
 * sheet on a thread-pool thread. There, CrearEncabezado writes the title block and column headers
 * and returns the column layout, the rows are written from a 2D array in one call, and a totals
 * row with SUM formulas follows. CancelTokenGlobal is shared between the export and the cancel
 * command: the export replaces it on each run, and CreateExcel polls it per row and before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Excel = Microsoft.Office.Interop.Excel;
using System.IO;
using System.Security.Cryptography;
using Marshal = System.Runtime.InteropServices.Marshal;
using COMException = System.Runtime.InteropServices.COMException;

namespace Tablero_Comercial.UI.Documents.DocumentDetail.Tabs
{
    class TabMovementsViewModel : ViewModelBase
    {
        /// <summary>
        /// Parent view model, source of the document, movements, header fields (Serie, Invoice,
        /// Concept, Date, Customer) and PermissionExportExcel. When it is null,
        /// CanExportExcelCommand returns false, so export cannot run.
        /// </summary>
        public DocumentDetailViewModel ViewModelFather { get; set; }
        List<Movement> _listOfMovements = new List<Movement>();
        /// <summary>
        /// Movements shown in the grid and exported; null when the parent or its document is
        /// missing. CalculateTotals runs only from the constructor, so assigning a new list later
        /// does not refresh the totals.
        /// </summary>
        public List<Movement> ListOfMovements
        {
            get { return _listOfMovements; }
            set
            {
                _listOfMovements = value;
                OnPropertyChanged(nameof(ListOfMovements));
            }
        }

        Movement _itemOfMovement;
        /// <summary>
        /// Selected grid row, held for binding only; nothing in this class reads it.
        /// </summary>
        public Movement ItemOfMovement
        {
            get { return _itemOfMovement; }
            set
            {
                _itemOfMovement = value;
                OnPropertyChanged(nameof(ItemOfMovement));
            }
        }

        /// <summary>
        /// Cancel control visibility, shown during an export and collapsed again in the export's
        /// finally block.
        /// </summary>
        Visibility _visibilityCancel = Visibility.Collapsed;
        public Visibility VisibilityCancel
        {
            get => _visibilityCancel;
            set
            {
                _visibilityCancel = value;
                OnPropertyChanged(nameof(VisibilityCancel));
            }
        }
        /// <summary>
        /// Bindable label text for the progress area; nothing in this class assigns it after the
        /// empty default.
        /// </summary>
        string _DescriptionLabelProgress = string.Empty;
        public string DescriptionLabelProgress
        {
            get { return _DescriptionLabelProgress; }
            set
            {
                _DescriptionLabelProgress = value;
                OnPropertyChanged(nameof(DescriptionLabelProgress));
            }
        }
        /// <summary>
        /// Shows the progress bar while an export runs.
        /// </summary>
        Visibility _VisibilityProgress = Visibility.Collapsed;
        public Visibility VisibilityProgress
        {
            get { return _VisibilityProgress; }
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }

        /// <summary>
        /// True while the work has no measurable progress (workbook setup, bulk write, save); false
        /// during the per-row loop, where ValueProgress is meaningful.
        /// </summary>
        bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        /// <summary>
        /// Progress as a fraction from 0 to 1, not a percentage. The row loop sets index/count
        /// rounded to two places, and SetValueProgress computes value/maximum.
        /// </summary>
        double _ValueProgress;
        public double ValueProgress
        {
            get { return _ValueProgress; }
            set
            {
                _ValueProgress = value;
                OnPropertyChanged(nameof(ValueProgress));
            }
        }

        /// <summary>
        /// Number of movements, set by CalculateTotals.
        /// </summary>
        int _totalRecord;
        public int TotalRecord
        {
            get { return _totalRecord; }
            set
            {
                _totalRecord = value;
                OnPropertyChanged("TotalRecord");
            }
        }
        /// <summary>
        /// Units of the document, taken from DocumentData.UnitsMovement rather than summed from the
        /// movements.
        /// </summary>
        double _totalProduct;
        public double TotalProduct
        {
            get { return _totalProduct; }
            set
            {
                _totalProduct = value;
                OnPropertyChanged("TotalProduct");
            }
        }
        double _totalPending;
        public double TotalPending
        {
            get { return _totalPending; }
            set
            {
                _totalPending = value;
                OnPropertyChanged("TotalPending");
            }
        }
        /// <summary>
        /// Document total as stored in DocumentData.
        /// </summary>
        double _total;
        public double Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged("Total");
            }
        }
        /// <summary>
        /// Sum of the document's three tax fields.
        /// </summary>
        double _totalTax;
        public double TotalTax
        {
            get { return _totalTax; }
            set
            {
                _totalTax = value;
                OnPropertyChanged("TotalTax");
            }
        }

        /// <summary>
        /// Sum of SalesAmount over all movements, kept in decimal.
        /// </summary>
        decimal _totalNeto;
        public decimal TotalNeto
        {
            get { return _totalNeto; }
            set
            {
                _totalNeto = value;
                OnPropertyChanged("TotalNeto");
            }
        }
        decimal _totalDiscount;
        public decimal TotalDiscount
        {
            get { return _totalDiscount; }
            set
            {
                _totalDiscount = value;
                OnPropertyChanged("TotalDiscount");
            }
        }
        decimal _totalCost;
        public decimal TotalCost
        {
            get { return _totalCost; }
            set
            {
                _totalCost = value;
                OnPropertyChanged("TotalCost");
            }
        }
        /// <summary>
        /// Neto minus discount minus cost.
        /// </summary>
        decimal _totalUtility;
        public decimal TotalUtility
        {
            get { return _totalUtility; }
            set
            {
                _totalUtility = value;
                OnPropertyChanged("TotalUtility");
            }
        }
        /// <summary>
        /// Utility divided by (neto minus discount), as a fraction; 0 when that base is 0.
        /// </summary>
        double _totalMargen;
        public double TotalMargen
        {
            get { return _totalMargen; }
            set
            {
                _totalMargen = value;
                OnPropertyChanged("TotalMargen");
            }
        }

        /// <summary>
        /// True while an export runs. CanExportExcelCommand reads it, so the export command cannot
        /// start a second time meanwhile.
        /// </summary>
        private bool _isExecutingExportExcel;
        public ICommand ExportCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        /// <summary>
        /// Token source shared by the export and the cancel command. ExecuteExportExcelCommand
        /// replaces it at the start of each export, so a cancel from an earlier run does not stop
        /// the next one.
        /// </summary>
        public CancellationTokenSource CancelTokenGlobal { get; set; } = new CancellationTokenSource();


        /// <summary>
        /// Wires both commands. Their CanExecute results are re-read on
        /// CommandManager.InvalidateRequerySuggested, which the export and cancel handlers call
        /// after changing state.
        /// </summary>
        public TabMovementsViewModel()
        {
            ExportCommand = new ViewModelCommand(ExecuteExportExcelCommand, CanExportExcelCommand);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
        }

        /// <summary>
        /// Chains to the parameterless constructor for the commands, then copies the movements and
        /// document totals from the parent.
        /// </summary>
        public TabMovementsViewModel(DocumentDetailViewModel viewModelFather) : this()
        {
            ViewModelFather = viewModelFather;
            ListOfMovements = ViewModelFather?.Document?.Movements;
            if (ViewModelFather?.Document?.DocumentData != null)
            {
                var documentData = ViewModelFather.Document.DocumentData;
                if (documentData != null)
                {
                    // Example: taxes 16, 0 and 2 give TotalTax 18.
                    TotalTax = documentData.Tax1 + documentData.Tax2 + documentData.Tax3;
                    Total = documentData.Total;

                    TotalProduct = documentData.UnitsMovement;
                }
            }
            else
            {
                // Without document data, tax and total are zeroed explicitly; TotalProduct keeps
                // its default 0.
                TotalTax = 0;
                Total = 0;
            }

            // Must run after ListOfMovements is assigned, because it reads that list.
            CalculateTotals();
        }
        void CalculateTotals()
        {
            // A null or empty list returns before any total is touched, leaving TotalRecord and
            // the decimal totals at 0.
            if (ListOfMovements?.Any() != true)
                return;
            var sumNeto = (decimal)0.0;
            var sumDiscount = (decimal)0.0;
            var sumCost = (decimal)0.0;

            foreach (var item in ListOfMovements)
            {
                sumNeto += (decimal)item.SalesAmount;
                sumDiscount += (decimal)item.Discount;
                sumCost += (decimal)item.AmountCost;
            }

            // Example: SalesAmount 1000, Discount 100, AmountCost 600 give utility 1000 − 100 −
            // 600 = 300, and margin 300 / (1000 − 100) ≈ 0.3333.
            var totUtility = sumNeto - sumDiscount - sumCost;
            // A zero base, such as sales fully discounted, yields margin 0 rather than a decimal
            // division by zero, which would throw.
            var totMargen = ((double)(sumNeto - sumDiscount == 0 ? 0 : totUtility / (sumNeto - sumDiscount)));

            TotalRecord = ListOfMovements.Count;
            TotalNeto = sumNeto;
            TotalDiscount = sumDiscount;
            TotalCost = sumCost;
            TotalUtility = totUtility;
            TotalMargen = totMargen;
        }

        /// <summary>
        /// Enabled only when the parent exists and grants export, no export is in progress, and the
        /// list holds at least one movement.
        /// </summary>
        bool CanExportExcelCommand(object obj)
        {
            return (ViewModelFather?.PermissionExportExcel ?? false) && !_isExecutingExportExcel && !DgvIsEmptyOrNull();
        }

        /// <summary>
        /// True until the current token source is cancelled. Each export creates a new source, so
        /// the command becomes available again for the next run.
        /// </summary>
        protected virtual bool CanCancel(object obj)
        {
            return !CancelTokenGlobal.Token.IsCancellationRequested;
        }

        /// <summary>
        /// Ejecuta acciones que necesitan ser controladas para obtener valores de acción
        /// </summary>
        protected async void ExecuteCancelCommand(object obj)
        {
            // Expects the command parameter to be the cancel button itself. Both the hide and the
            // token cancel finish synchronously, and the requery afterwards lets CanCancel report
            // false so the command disables.
            var task1 = HideButton(obj as Button);
            var task2 = Cancel();
            await Task.WhenAll(task1, task2);
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// True for a null list or one with no items; used by CanExportExcelCommand.
        /// </summary>
        public bool DgvIsEmptyOrNull()
        {
            return ListOfMovements == null || ListOfMovements.Count <= 0;
        }

        /// <summary>
        /// Async void command handler. It runs on the UI thread up to the await, so the dialogs and
        /// cursor change happen there. Its work sits in a try whose catch blocks and finally handle
        /// every outcome.
        /// </summary>
        private async void ExecuteExportExcelCommand(object obj)
        {
            // Raising the requery right after setting the flag makes CanExportExcelCommand return
            // false, disabling the export for its duration.
            _isExecutingExportExcel = true; CommandManager.InvalidateRequerySuggested();

            // Fresh source for this run, which also makes CanCancel true again.
            CancelTokenGlobal = new CancellationTokenSource();

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            VisibilityProgress = Visibility.Visible;
            IsIndeterminate = true;
            VisibilityCancel = Visibility.Visible;

            try
            {
                // Reports are offered in a "Reportes Tablero" folder beneath the configured
                // company route, created if absent.
                var nameDirectory = Tablero_Comercial.Properties.Settings.Default.CompanyRoute + @"\Reportes Tablero";

                if (!Directory.Exists(nameDirectory))
                {
                    Directory.CreateDirectory(nameDirectory);
                }
                // The default file name carries Serie, Invoice and today's date as dd-MM-yyyy;
                // without a parent, the Serie and Folio parts are empty.
                Microsoft.Win32.FileDialog dialogSave = new Microsoft.Win32.SaveFileDialog
                {
                    InitialDirectory = nameDirectory,
                    DefaultExt = ".xlsx",
                    Filter = "Libros de Excel (.xlsx)|*.xlsx",
                    FileName = $"Detalle_Documento_Serie-{ViewModelFather?.Serie ?? ""}_Folio-{ViewModelFather?.Invoice ?? ""}_Exportado_{DateTime.Today:dd-MM-yyyy}",
                };

                // ShowDialog returns a nullable bool. Closing the dialog without saving gives
                // false, and the method skips to the finally block without exporting.
                if (dialogSave.ShowDialog().Value)
                {
                    if (File.Exists(dialogSave.FileName))
                    {
                        var fileInfo = new FileInfo(dialogSave.FileName);
                        // If ArchivoAbierto reports true for the existing file, the user is told
                        // it cannot be replaced and the method returns; finally still resets
                        // progress and cursor.
                        if (ArchivoAbierto(fileInfo))
                        {
                            MessageBox.Show("No se puede generar Documento Excel de exportación de Detalle de Documento, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel Detalle", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // The old file is removed first, so SaveAs writes to a free path.
                        File.Delete(dialogSave.FileName);
                    }

                    // CreateExcel resolves true on success. Cancellation and errors arrive as
                    // exceptions from this await, not as false.
                    if (await CreateExcel(dialogSave.FileName, ListOfMovements, CancelTokenGlobal))
                    {
                        if (MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // Opens the saved workbook with the shell's default handler for .xlsx
                            // files.
                            System.Diagnostics.Process.Start(dialogSave.FileName);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation ends the export silently. It can come from the row loop, from the
                // pre-save check, or from a token already cancelled when Task.Run starts.
                return;
            }
            catch (Exception ex)
            {
                // Any other exception shows its raw message. Logging and the second, explanatory
                // message happen only when no cancel was requested, so failures that follow a
                // cancel are not logged.
                MessageBox.Show(ex.Message);

                if (!CancelTokenGlobal.Token.IsCancellationRequested)
                {
                    Configuracion.GuardarError($"TrowIn: TabMovementsViewModel.ExecuteExportExcelCommand\tErrorMessage:{ex.Message}");
                    MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo", "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // Runs on every exit path, including the early return, so the progress bar, cancel
                // control and wait cursor never outlive the export and the export command is
                // re-enabled.
                VisibilityProgress = Visibility.Collapsed;
                VisibilityCancel = Visibility.Collapsed;
                IsIndeterminate = false;
                ValueProgress = 0;

                Mouse.OverrideCursor = null;

                _isExecutingExportExcel = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Establece un nuevo valor a la barra de progreso de memoria
        /// </summary>
        /// <param name="maximum">Representa el total</param>
        /// <param name="value">Valor a mostar como porcentaje</param>
        internal Task SetValueProgress(double maximum, double value)
        {
            // A non-positive maximum is clamped to 1 to avoid dividing by zero.
            maximum = maximum <= 0 ? 1 : maximum;
            // Example: value 25, maximum 200 gives 2500 / 200 = 12.5, then / 100 = 0.125, the same
            // 0-to-1 fraction used by the row loop.
            var status = (value * 100d) / maximum;
            status /= 100d;
            ValueProgress = status;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Crea excel
        /// </summary>
        /// <param name="filename">Es el nombre del excel a generar</param>
        protected Task<bool> CreateExcel(string filename, List<Movement> list, CancellationTokenSource cancellationTokenSource)
        {
            // Builds the workbook on a thread-pool thread so the UI stays responsive. The lambda
            // returns a Task<bool>, which Task.Run unwraps, so awaiting yields true or rethrows
            // the exception passed to Task.FromException.
            return Task.Run(() =>
            {
                object[,] values;
                Excel.Application application = null;
                Excel.Workbook workbook = null;
                Excel.Worksheet ws = null;
                try
                {
                    if (IsIndeterminate)
                    {
                        IsIndeterminate = true;
                    }
                    ValueProgress = 0;
                    VisibilityProgress = Visibility.Visible;

                    // Starts a new Excel instance via COM. Every COM object taken here or in the
                    // helpers is released explicitly with Marshal.ReleaseComObject.
                    application = new Excel.Application();
                    workbook = application.Workbooks.Add(Type.Missing);
                    ws = workbook.Worksheets[1];
                    // The tuple holds the first detail row, the header row, the column count, and
                    // the 1-based positions of the units, first and last amount, pending units and
                    // margin columns; margin is -1 without utility access.
                    var RowHeaderColumns = CrearEncabezado(ws);
                    var (column, _, Columns, ColumnUnits, ColumnLeftImports, ColumnRightImports, ColumnUnitsPending, ColumnMargin) = RowHeaderColumns;
                    // One row per movement and one column per header, so the whole block goes to
                    // the sheet in one assignment instead of one COM call per cell.
                    values = new object[list.Count, Columns];

                    var index = 0;
                    Action<Movement, int> AddItem = null, setTotal = null;
                    Action<int, int> CreateTotal = null;

                    // Utility access decides the layout: ten columns including cost, utility and
                    // margin, or seven without them. AddItem and CreateTotal must match the
                    // columns CrearEncabezado produced for the same flag.
                    if (RuntimeEnvironment.SalesUtilityAccess)
                    {
                        AddItem = new Action<Movement, int>((item, i) =>
                        {
                            // Array index i maps to sheet column i + 1, so index 2 (Units) lands
                            // in ColumnUnits, column 3.
                            values[i, 0] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.Code);
                            values[i, 1] = item.Name;
                            values[i, 2] = item.Units;
                            values[i, 3] = item.UnitOfMeasurement;
                            values[i, 4] = item.SalesAmount;
                            values[i, 5] = item.Discount;
                            values[i, 6] = item.AmountCost;
                            values[i, 7] = item.Utility;
                            values[i, 8] = item.Margin;
                            values[i, 9] = item.PendingUnits;
                        });

                        // The totals row sits one blank row below the data: for data rows 8 to 12
                        // it is row 14.
                        CreateTotal = new Action<int, int>((RowfirstItem, RowlastItem) =>
                        {
                            var columnLetterUnits = UtilitiesForExcel.GetExcelColumnName(ColumnUnits);
                            // "Totales" goes in the column left of units, column B.
                            var range = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnUnits - 1)}{RowlastItem + 2}", Type.Missing];
                            if (range != null)
                            {
                                range.Value = "Totales";
                                Marshal.ReleaseComObject(range);
                            }
                            // Multi-area range: with utility access, C14, E14:H14 and J14,
                            // covering units, importe through utilidad, and pending units. Margin
                            // I14 is excluded and gets its own formula below.
                            var rangeOperation = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnUnits)}{RowlastItem + 2},{UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports)}{RowlastItem + 2}:{UtilitiesForExcel.GetExcelColumnName(ColumnRightImports)}{RowlastItem + 2},{UtilitiesForExcel.GetExcelColumnName(ColumnUnitsPending)}{RowlastItem + 2}", Type.Missing];
                            if (rangeOperation != null)
                            {
                                // The formula uses the units column letter with a relative column
                                // and absolute rows. Excel shifts the column for each cell in the
                                // range, so E14 gets =SUM(E$8:E$12), and so on.
                                rangeOperation.Value = $"=SUM({columnLetterUnits}${RowfirstItem}:{columnLetterUnits}${RowlastItem})";
                                Marshal.ReleaseComObject(rangeOperation);
                            }
                            var rangeMargen = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnMargin)}{RowlastItem + 2}", Type.Missing];
                            if (rangeMargen != null)
                            {
                                // Totals margin is utilidad over (importe minus descuento) on the
                                // totals row, e.g. =H14 / (E14 - F14), the same rule as
                                // TotalMargen.
                                rangeMargen.Value = $"={UtilitiesForExcel.GetExcelColumnName(ColumnMargin - 1)}{RowlastItem + 2} / ({UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports)}{RowlastItem + 2} - {UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports + 1)}{RowlastItem + 2})";
                                rangeMargen.Font.Bold = true;
                                Marshal.ReleaseComObject(rangeMargen);
                            }

                            // Borders and bold span from the "Totales" label to the last column.
                            var rangeMargin = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnUnits - 1)}{RowlastItem + 2}:{UtilitiesForExcel.GetExcelColumnName(Columns)}{RowlastItem + 2}", Type.Missing];
                            if (rangeMargin != null)
                            {
                                rangeMargin.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                                rangeMargin.Font.Bold = true;
                                Marshal.ReleaseComObject(rangeMargin);
                            }
                        });
                    }
                    else
                    {
                        // Without utility access, pending units take array index 6, i.e. column 7,
                        // matching ColumnUnitsPending from the header.
                        AddItem = new Action<Movement, int>((item, i) =>
                        {
                            values[i, 0] = UtilitiesForExcel.NormaliceTextCodesForExcel(item.Code);
                            values[i, 1] = item.Name;
                            values[i, 2] = item.Units;
                            values[i, 3] = item.UnitOfMeasurement;
                            values[i, 4] = item.SalesAmount;
                            values[i, 5] = item.Discount;
                            values[i, 6] = item.PendingUnits;
                        });
                        CreateTotal = new Action<int, int>((RowfirstItem, RowlastItem) =>
                        {
                            var range = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnUnits - 1)}{RowlastItem + 2}", Type.Missing];
                            if (range != null)
                            {
                                range.Value = "Totales";
                                Marshal.ReleaseComObject(range);
                            }
                            // Here ColumnRightImports is the discount column, so the range is C14,
                            // E14:F14 and G14.
                            var rangeOperation = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnUnits)}{RowlastItem + 2},{UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports)}{RowlastItem + 2}:{UtilitiesForExcel.GetExcelColumnName(ColumnRightImports)}{RowlastItem + 2},{UtilitiesForExcel.GetExcelColumnName(ColumnUnitsPending)}{RowlastItem + 2}", Type.Missing];
                            if (rangeOperation != null)
                            {
                                var value = UtilitiesForExcel.GetExcelColumnName(ColumnUnits);
                                rangeOperation.Value = $"=SUM({value}${RowfirstItem}:{value}${RowlastItem})";
                                Marshal.ReleaseComObject(rangeOperation);
                            }
                            var rangeMargin = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnUnits - 1)}{RowlastItem + 2}:{UtilitiesForExcel.GetExcelColumnName(Columns)}{RowlastItem + 2}", Type.Missing];
                            if (rangeMargin != null)
                            {
                                rangeMargin.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                                rangeMargin.Font.Bold = true;
                                Marshal.ReleaseComObject(rangeMargin);
                            }
                        });
                    }

                    // Switches the bar to determinate for the row loop.
                    IsIndeterminate = false;
                    foreach (var item in list)
                    {
                        // Checked before each row, so a cancel stops within one row. The thrown
                        // exception reaches the catch below, which closes Excel without saving.
                        if (cancellationTokenSource?.IsCancellationRequested == true)
                        {
                            throw new TaskCanceledException();
                        }
                        AddItem.Invoke(item, index);
                        index++;
                        // Example: row 3 of 7 gives 3 / 7 ≈ 0.4286, rounded to 0.43.
                        var valueprogress = Math.Round(((double)index / list.Count), 2, MidpointRounding.AwayFromZero);

                        // Dispatches to the UI thread only when the rounded value changes, so at
                        // most 101 distinct values are posted however long the list is.
                        if (ValueProgress != valueprogress)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ValueProgress = valueprogress;
                            }));
                        }
                    }
                    list = null;

                    // Back to indeterminate, since the bulk write, formatting and save give no
                    // row-level progress.
                    IsIndeterminate = true;

                    // Skipped for an empty list, which leaves only the header on the sheet.
                    if (values.GetLength(0) > 0)
                    {
                        // Last data row is first data row + count − 1, e.g. 8 + 5 − 1 = 12.
                        var RowlastItem = (column + values.GetLength(0)) - 1;
                        CreateTotal(column, RowlastItem);

                        // The range (A8:J12 or A8:G12 in the example) has exactly the array's
                        // shape, so assigning the 2D array fills every cell in one call.
                        var range = ws.Range[$"A{column}:{UtilitiesForExcel.GetExcelColumnName(Columns)}{(column + values.GetLength(0)) - 1}", Type.Missing];
                        if (range != null)
                        {
                            range.Value = values;
                            range.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                            Marshal.ReleaseComObject(range);
                        }
                        // Format ranges run to first row + count + 1, i.e. through the totals row
                        // (8 + 5 + 1 = 14), so the totals share the column's format.
                        var rangeNumberFormat = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnUnits)}{column}:{UtilitiesForExcel.GetExcelColumnName(ColumnUnits)}{(column + values.GetLength(0) + 1)}", Type.Missing];
                        if (rangeNumberFormat != null)
                        {
                            rangeNumberFormat.NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                            Marshal.ReleaseComObject(rangeNumberFormat);
                        }
                        rangeNumberFormat = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnLeftImports)}{column}:{UtilitiesForExcel.GetExcelColumnName(ColumnRightImports)}{(column + values.GetLength(0) + 1)}", Type.Missing];
                        if (rangeNumberFormat != null)
                        {
                            rangeNumberFormat.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                            Marshal.ReleaseComObject(rangeNumberFormat);
                        }
                        // The percentage format applies only when the margin column exists;
                        // ColumnMargin is -1 otherwise.
                        if (ColumnMargin > 0)
                        {
                            rangeNumberFormat = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnMargin)}{column}:{UtilitiesForExcel.GetExcelColumnName(ColumnMargin)}{(column + values.GetLength(0) + 1)}", Type.Missing];
                            if (rangeNumberFormat != null)
                            {
                                rangeNumberFormat.NumberFormat = "0.00%_);[Red](0.00%)";
                                Marshal.ReleaseComObject(rangeNumberFormat);
                            }
                        }
                        rangeNumberFormat = ws.Range[$"{UtilitiesForExcel.GetExcelColumnName(ColumnUnitsPending)}{column}:{UtilitiesForExcel.GetExcelColumnName(ColumnUnitsPending)}{(column + values.GetLength(0) + 1)}", Type.Missing];
                        if (rangeNumberFormat != null)
                        {
                            rangeNumberFormat.NumberFormat = "#,##0.00_);[Red](#,##0.00)";
                            Marshal.ReleaseComObject(rangeNumberFormat);
                        }
                    }
                    values = null;

                    // These layout steps are cosmetic. A COMException from any of them is
                    // swallowed, so the workbook is still saved.
                    try
                    {
                        ws.Columns.AutoFit();

                        ws.Activate();
                        ws.Application.ActiveWindow.DisplayGridlines = false;
                        // SplitRow of first detail row − 1 freezes rows 1 through 7, keeping the
                        // title block and column headers visible while scrolling.
                        ws.Application.ActiveWindow.SplitRow = column - 1;
                        ws.Application.ActiveWindow.FreezePanes = true;

                        //Establecer ancho a las columnas según su posición
                        UtilitiesForExcel.IncrementColumnWidth(ref ws, Columns, Columns - 2, 2);
                    }
                    catch (COMException)
                    {
                    }
                    // Last cancellation check; from here on, save, close and quit run to
                    // completion.
                    if (cancellationTokenSource?.IsCancellationRequested == true)
                    {
                        throw new TaskCanceledException();
                    }
                    //Guardar Documento
#pragma warning disable CSE0003 // Usar expresión de cuerpo para los métodos
                    workbook.SaveAs(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
#pragma warning restore CSE0003 // Usar expresión de cuerpo para los métodos
                    //Cerrar Libro y salir
#pragma warning disable CSE0003 // Usar expresión de cuerpo para los métodos
                    workbook.Close(true, Type.Missing, Type.Missing);
#pragma warning restore CSE0003 // Usar expresión de cuerpo para los métodos

                    //Salir de Excel; 
                    application.Quit();

                    // Reached only after save, close and quit have succeeded.
                    return Task.FromResult(true);
                }
                catch (Exception ex)
                {
                    // On failure the workbook is closed without saving and Excel is quit. Each
                    // step has its own try, so a COM error in one does not skip the other.
                    try
                    {
                        workbook?.Close(false, Type.Missing, Type.Missing);
                    }
                    catch (COMException)
                    {
                    }
                    try
                    {
                        application?.Quit();
                    }
                    catch (COMException)
                    {
                    }
                    // The caught exception, TaskCanceledException included, is returned as a
                    // faulted task and rethrown at the await.
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    //Liberar Recurso;
                    if (ws != null)
                    {
                        // Runs on both success and failure paths and releases in reverse order of
                        // creation: worksheet, workbook, then application.
                        Marshal.ReleaseComObject(ws);
                    }
                    if (workbook != null)
                    {
                        Marshal.ReleaseComObject(workbook);
                    }
                    if (application != null)
                    {
                        Marshal.ReleaseComObject(application);
                    }
                }

            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);
        }
        /// <summary>
        /// Crea el encabezado del Excel
        /// </summary>
        private (int rowOfDetail, int rowOfColumnHeader, int TotalColumnCount,
            int ColumnUnits, int ColumnLeftImports, int ColumnRightImports, int ColumnUnitsPending, int ColumnMargin) CrearEncabezado(Excel.Worksheet worksheet)
        {
            // Writes the title block and column headers, then returns where the data starts and
            // where each relevant column sits.
            int column = 0;
            // ColumnMargin starts at -1 so callers can tell when the margin column is absent.
            var Columns = 0; var ColumnUnits = 0; var ColumnLeftImports = 0; var ColumnRightImports = 0; var ColumnUnitsPending = 0; var ColumnMargin = -1;


            var list = new List<object>() { "Código", "Producto", "Unidades" };
            // Each position is read right after its header is added, so list.Count is that
            // header's 1-based column: Unidades is 3 and Importe is 5.
            ColumnUnits = list.Count;
            list.Add("UM");
            list.Add("Importe");
            ColumnLeftImports = list.Count;
            list.Add("Descuento");

            // With utility access: Costo 7, Utilidad 8 (last amount column), Margen 9 and Unidades
            // Pendientes 10, for 10 columns in all.
            if (RuntimeEnvironment.SalesUtilityAccess)
            {
                list.Add("Costo");
                list.Add("Utilidad");
                ColumnRightImports = list.Count;
                list.Add("Margen");
                ColumnMargin = list.Count;
                list.Add("Unidades Pendientes");
                ColumnUnitsPending = list.Count;
            }
            else
            {
                // Without it, the last amount column is Descuento (6) and Unidades Pendientes is
                // 7, for 7 columns.
                ColumnRightImports = list.Count;
                list.Add("Unidades Pendientes");
                ColumnUnitsPending = list.Count;
            }
            Columns = list.Count;
            //Cabecera
            var rowIndex = 1;

            // Letter of the last column, used to size the merged rows and to place the date.
            string LetterColumns = UtilitiesForExcel.GetExcelColumnName(Columns);
            //Aplicación
            var range = worksheet.Range[$"A{rowIndex}:C{rowIndex}", Type.Missing];
            if (range != null)
            {
                range.Merge(Type.Missing);
                // Application name and version, merged across A1:C1.
                range.Value = $"Tablero Comercial v{RuntimeEnvironment.Version}";
                range.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
                range.Font.Bold = true;
                Marshal.ReleaseComObject(range);
            }
            var range3 = worksheet.Range[$"{LetterColumns}{rowIndex}", Type.Missing];
            if (range3 != null)
            {
                // The custom format places year, month and day between literal commas to build a
                // DATE formula, so the cell holds an Excel date rather than text.
                range3.Value = string.Format("=DATE({0:yyyy,MM,dd})", DateTime.Now);
                range3.Font.Bold = true;
                Marshal.ReleaseComObject(range3);
            }
            rowIndex++;
            //Nombre de la Compañia
            var range2 = worksheet.Range[$"A{rowIndex}:{LetterColumns}{rowIndex}", Type.Missing];
            if (range2 != null)
            {
                range2.Merge(Type.Missing);
                range2.Value = Properties.Settings.Default.CompanyName;
                Marshal.ReleaseComObject(range2);
            }

            rowIndex++;
            range2 = worksheet.Range[$"A{rowIndex}:{LetterColumns}{rowIndex}", Type.Missing];
            if (range2 != null)
            {
                range2.Merge(Type.Missing);
                range2.Value = "Detalle de Documento";
                Marshal.ReleaseComObject(range2);
            }
            rowIndex++;
            range2 = worksheet.Range[$"A{rowIndex}:{LetterColumns}{rowIndex}", Type.Missing];
            if (range2 != null)
            {
                range2.Merge(Type.Missing);
                // The date part is empty when there is no parent.
                var fecha = ViewModelFather != null ? string.Format("{0:dd/MM/yyyy}", ViewModelFather?.Date) : string.Empty;
                range2.Value = "Serie:" + ViewModelFather?.Serie + " \t Folio:" + ViewModelFather.Invoice + " \t Concepto: " + ViewModelFather?.Concept + " \t Fecha: " + fecha;
                Marshal.ReleaseComObject(range2);
            }
            rowIndex++;
            range2 = worksheet.Range[$"A{rowIndex}:{LetterColumns}{rowIndex}", Type.Missing];
            if (range2 != null)
            {
                range2.Merge(Type.Missing);
                range2.Value = "Código: " + ViewModelFather?.Customer?.Code + " \t Razón Social: " + ViewModelFather?.Customer?.Name;
                Marshal.ReleaseComObject(range2);
            }

            //position de encabezado
            var encabezado = worksheet.Range[$"A2:{LetterColumns}{rowIndex}", Type.Missing];
            // Rows 2 through 5 (company, title, document line and customer line) are centred and
            // bold.
            if (encabezado != null)
            {
                encabezado.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter; encabezado.Font.Bold = true;
            }
            // Leaves row 6 blank and puts the column headers in row 7.
            rowIndex += 2;

            // Headers go in as a 1 × N array in a single assignment.
            var arrayColumn = new object[1, Columns];
            for (int j = 0; j < Columns; j++)
            {
                arrayColumn[0, j] = list[j];
            }
            var rangeC = worksheet.Range[$"A{rowIndex}:{UtilitiesForExcel.GetExcelColumnName(arrayColumn.GetLength(1))}{rowIndex}", Type.Missing];
            if (rangeC != null)
            {
                // Header row gets a fixed dark fill and white bold text.
                rangeC.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#343A89");
                rangeC.Font.Color = System.Drawing.Color.White;
                rangeC.Value = arrayColumn; rangeC.Font.Bold = true;
                rangeC.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                // Puts AutoFilter dropdowns on the header row, filtering the data below it.
                rangeC.AutoFilter(1, Type.Missing, Excel.XlAutoFilterOperator.xlAnd, Type.Missing, true);
                Marshal.ReleaseComObject(rangeC);
            }
            rowIndex++;
            // The first detail row is 8, and both leading tuple elements receive this same value.
            column = rowIndex;
            return (column, rowIndex, Columns, ColumnUnits, ColumnLeftImports, ColumnRightImports, ColumnUnitsPending, ColumnMargin);
        }
        /// <summary>
        /// Envia la petición de cancelar
        /// </summary>
        private Task Cancel()
        {
            // Only signals the token; CreateExcel notices it at its next check.
            CancelTokenGlobal.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Oculta un botón
        /// </summary>
        internal static Task HideButton(Button Btn)
        {
            // Collapses the button on the spot. VisibilityCancel is left unchanged here; the
            // export's finally block collapses it.
            Btn.Visibility = Visibility.Collapsed;
            return Task.CompletedTask;
        }
    }



}
