/*
 * Builds a purchase report as an Excel workbook. A form supplies a date range, product and
 * supplier code ranges, a product or supplier grouping, a summarized or detailed layout, and
 * optional extra document and movement columns. The constructor wires the commands and starts
 * LoadAsync, which fills the classifier and concept pickers, while CanExeReport enables the report
 * command only when permissions, radio choices and code ranges are consistent.
 * ExecuteReportCommandAsync snapshots the choices, validates the ranges, asks for a save path,
 * awaits GenerateReportAsync and then releases the shared workbook and application objects.
 * GenerateExcel picks the detailed or summarized writer; both fill the shared worksheet from
 * ListMovementsDetail, and the workbook is then saved and closed. ExecutingReport is the shared
 * flag that blocks a second run until the UI has been restored.
 */
using Microsoft.Office.Interop.Excel;
using MathNet.Numerics;
using Microsoft.Win32;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarContentDialogs;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter;
using Tablero_Comercial.UI.Components.SearchAproximation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tablero_Comercial.Properties;

namespace Tablero_Comercial.UI.Purchase.PurchaseReport
{
    internal partial class PurchaseReportViewModel : DocumentViewModelBase
    {
        #region Variables
        /// <summary>
        /// Set while a report run is in progress. CanExeReport returns false while it is true, and
        /// every exit path of ExecuteReportCommandAsync clears it and then re-queries command state
        /// so the button becomes usable again.
        /// </summary>
        private bool ExecutingReport;

        /// <summary>
        /// Extra document-level columns the user can tick, with Ids 1 to 5. Only checked entries
        /// are cloned into a run, and each one adds a column after the 33 fixed columns of the
        /// detailed layout.
        /// </summary>
        private List<SelectItem> _listOfDocumentPlus = new List<SelectItem>()
        {
            new SelectItem(){Id=1,Name="Referencia de documento",IsChecked = false},
            new SelectItem(){Id=2,Name="Observación de documento",IsChecked = false},
            new SelectItem(){Id=3,Name="Texto extra 1",IsChecked = false},
            new SelectItem(){Id=4,Name="Texto extra 2",IsChecked = false},
            new SelectItem(){Id=5,Name="Texto extra 3",IsChecked = false},
        };
        /// <summary>
        /// Replacing the whole list raises a change notification. Ticking an entry only changes
        /// that item's IsChecked, which the report reads once when a run starts.
        /// </summary>
        public List<SelectItem> ListOfDocumentPlus
        {
            // Returns the live list, so ExecuteReportCommandAsync filters and clones it rather
            // than keeping a reference to it.
            get => _listOfDocumentPlus;
            set
            {
                _listOfDocumentPlus = value;
                OnPropertyChanged(nameof(ListOfDocumentPlus));
            }
        }

        // Opciones extra para Los movimeintos
        private List<SelectItem> _listOfMovementPlus = new List<SelectItem>()
        {
            new SelectItem(){Id=1,Name="Almacén del movimiento",IsChecked = false},
            new SelectItem(){Id=2,Name="Referencia de movimiento",IsChecked = false},
            new SelectItem(){Id=3,Name="Observación de movimiento",IsChecked = false},
            new SelectItem(){Id=4,Name="Texto extra 1",IsChecked = false},
            new SelectItem(){Id=5,Name="Texto extra 2",IsChecked = false},
            new SelectItem(){Id=6,Name="Texto extra 3",IsChecked = false},
        };
        /// <summary>
        /// Movement-level extra columns, six options with Ids 1 to 6. Checked ones are cloned when
        /// a run starts and written after the document extras, so the detailed sheet is 33 columns
        /// plus both checked counts wide.
        /// </summary>
        public List<SelectItem> ListOfMovementPlus
        {
            // The same list instance the checkboxes edit; a run reads it only once at the start.
            get => _listOfMovementPlus;
            set
            {
                _listOfMovementPlus = value;
                OnPropertyChanged(nameof(ListOfMovementPlus));
            }
        }

        private bool _IsChecked_Grouped_Supplier;
        /// <summary>
        /// Supplier grouping radio. CanExeReport requires it to differ from
        /// IsChecked_Grouped_Product, so exactly one grouping is active when a report runs.
        /// </summary>
        public bool IsChecked_Grouped_Supplier
        {
            get => _IsChecked_Grouped_Supplier;
            set
            {
                _IsChecked_Grouped_Supplier = value;
                OnPropertyChanged(nameof(IsChecked_Grouped_Supplier));
            }
        }

        /// <summary>
        /// Supplier code range picker, built over the customer repository and restricted to the
        /// provider type. Its SearchSelectInitial and SearchSelectFinal codes must both be
        /// non-empty before the report command enables.
        /// </summary>
        private SearchAproximationViewModel _searchAproxSupplierContext = new SearchAproximationViewModel(new CustumerRepository(), null, TypeCustomerProvider.Provider);
        /// <summary>
        /// Replacing the picker notifies the view; CanExeReport and ExecuteReportCommandAsync read
        /// whichever instance is current at call time.
        /// </summary>
        public SearchAproximationViewModel SearchAproxSupplierContext
        {
            get => _searchAproxSupplierContext;
            set
            {
                _searchAproxSupplierContext = value;
                OnPropertyChanged(nameof(SearchAproxSupplierContext));
            }
        }

        /// <summary>
        /// Product code range picker over all product types. The same non-empty rule applies to its
        /// initial and final codes.
        /// </summary>
        private SearchAproximationViewModel _searchAproxProductContext = new SearchAproximationViewModel(new ProductRepository(), null, TypoProduc.AllProduc);
        public SearchAproximationViewModel SearchAproxProductContext
        {
            get => _searchAproxProductContext;
            set
            {
                _searchAproxProductContext = value;
                OnPropertyChanged(nameof(SearchAproxProductContext));
            }
        }

        /// <summary>
        /// Product classifier picker. It stays null until LoadAsync has loaded
        /// ClassificationProduct, so bindings see it appear after construction.
        /// </summary>
        private ContentSorterViewModel _contentVMClassifierProduct;
        public ContentSorterViewModel ContentVMClassifierProduct
        {
            get => _contentVMClassifierProduct;
            set
            {
                _contentVMClassifierProduct = value;
                OnPropertyChanged(nameof(ContentVMClassifierProduct));
            }
        }

        /// <summary>
        /// Supplier classifier picker, assigned in LoadAsync only after the product picker has been
        /// built.
        /// </summary>
        private ContentSorterViewModel _contentVMClassifierSupplier;
        public ContentSorterViewModel ContentVMClassifierSupplier
        {
            get => _contentVMClassifierSupplier;
            set
            {
                _contentVMClassifierSupplier = value;
                OnPropertyChanged(nameof(ContentVMClassifierSupplier));
            }
        }
        #endregion
        /// <summary>
        /// Declared async void, so the constructor's call returns at the first await and the rest
        /// continues later on the captured context. Steps run one after another: each
        /// classification is loaded before its sorter view model is built from it, and
        /// purchase-document concepts are fetched last.
        /// </summary>
        protected override async void LoadAsync()
        {
            await InitialicedClassificationProducto();
            // Built from ClassificationProduct right after the await above, so the sorter receives
            // the loaded classification.
            ContentVMClassifierProduct = new ContentSorterViewModel(ClassificationProduct);
            await InitialicedClassificationSupplier();
            ContentVMClassifierSupplier = new ContentSorterViewModel(ClassificationSupplier);

            // Concepts are filtered to the purchase-document report type and shown with an empty
            // selection under the "Conceptos" title.
            List<Search> ListSearchConcept = await ConceptRepository.GetConceptsList(TypeReport.DocumentBuy);
            ConceptContentViewModel = new ContentConceptViewModel(ListSearchConcept, new List<Search>(), "Conceptos");
        }
        /// <summary>
        /// Restores the default radios, product grouping and detailed layout, the same pair the
        /// constructor sets.
        /// </summary>
        public void ResetValuesRB()
        {
            IsChecked_Grouped_Product = true;
            IsChecked_Form_Detailed = true;
        }
        /// <summary>
        /// Chains to the parameterless constructor, so commands, defaults and loading are set up
        /// before the window reference is stored.
        /// </summary>
        public PurchaseReportViewModel(System.Windows.Window WinTeam)
             : this()
        {
            this.WinTeam = WinTeam;
        }

        /// <summary>
        /// Commands are created first, and LoadAsync is fired last without being awaited, so the
        /// view model exists before its pickers finish loading.
        /// </summary>
        public PurchaseReportViewModel()
        {
            //Inicialicen comandos
            ExeReportCommand = new ViewModelCommand(ExecuteReportCommandAsync, CanExeReport);
            // The cancel command's own execute and can-execute logic sit outside this class.
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);

            // Product grouping is true while IsChecked_Grouped_Supplier keeps its false default,
            // which already satisfies the grouping check in CanExeReport.
            IsChecked_Grouped_Product = true;
            IsChecked_Form_Detailed = true;

            // No run is active at construction, so only the other conditions in CanExeReport
            // decide whether the command starts out enabled.
            ExecutingReport = false;

            LoadAsync();
        }

        /// <summary>
        /// Enables the report only when every condition holds. The user needs both the access and
        /// the Excel permission for the purchase report, each radio pair must differ, both product
        /// codes and both supplier codes must be non-empty, and no run may be in progress. A null
        /// authorization entry makes the ?. chain yield null, which is not == true, so the command
        /// stays disabled.
        /// </summary>
        protected override bool CanExeReport(object param)
        {
            if (Authorization.A_PurchaseReport?.Access == true)
            {
                if (Authorization.A_PurchaseReport?.Excel == true)
                {
                    // Differing values mean one option is true and the other false; both true or
                    // both false disables the command.
                    if (IsChecked_Grouped_Product != IsChecked_Grouped_Supplier &&
                        IsChecked_Form_Summarized != IsChecked_Form_Detailed)
                    {
                        var InitialDateToCompare = InitialDate;
                        var FinalDateToCompare = FinalDate;
                        // With a null anywhere in a Code?.Length chain, the comparison with 0 is
                        // false, so any missing selection disables the command.
                        if (SearchAproxProductContext?.SearchSelectInitial?.Code?.Length > 0 &&
                            SearchAproxProductContext?.SearchSelectFinal?.Code?.Length > 0)
                        {
                            if (SearchAproxSupplierContext?.SearchSelectInitial?.Code?.Length > 0 &&
                                SearchAproxSupplierContext?.SearchSelectFinal?.Code?.Length > 0)
                            {
                                // All checks passed; the only thing still blocking is a run
                                // already in progress.
                                return !ExecutingReport;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Async void command handler. It marks the run, snapshots the options, prepares
        /// cancellation and UI, validates, chooses the file, generates and then restores the UI.
        /// The two early returns undo the UI changes themselves, and the common tail at the end
        /// runs both after a generation attempt and after a cancelled save dialog.
        /// </summary>
        protected override async void ExecuteReportCommandAsync(object obj)
        {
            // Set before the first await, so CanExeReport disables the command while the rest of
            // the handler is suspended.
            ExecutingReport = true;

            // Local copies shadow the properties, so the flags used for generation are those in
            // effect when the run started, even if the user changes the radios meanwhile.
            var IsChecked_Form_Summarized = this.IsChecked_Form_Summarized;
            var IsChecked_Form_Detailed = this.IsChecked_Form_Detailed;
            var IsChecked_Grouped_Product = this.IsChecked_Grouped_Product;
            var IsChecked_Grouped_Supplier = this.IsChecked_Grouped_Supplier;

            List<SelectItem> listOfDocumentPlus = null, listOfMovementPlus = null;

            // Checked extras are cloned into new lists, so toggling checkboxes while Excel is
            // being filled does not change this run's columns. The two filters run on pool
            // threads, and the handler resumes only after both lists are assigned.
            await Task.WhenAll(Task.Run(()=> { listOfDocumentPlus = _listOfDocumentPlus.Where(x => x.IsChecked).Select(x => (SelectItem)x.Clone()).ToList(); }),
            Task.Run(() => { listOfMovementPlus = _listOfMovementPlus.Where(x => x.IsChecked).Select(x => (SelectItem)x.Clone()).ToList(); }));

            // A new token source for each run; the catch block below reads it to tell a user
            // cancel from a real failure.
            CancelTokenGlobal = new CancellationTokenSource();

            // The command parameter is used as the clicked Button, disabled for the run and
            // re-enabled on every exit path.
            var btn = obj as System.Windows.Controls.Button;
            IsCancelVisibility = Visibility.Visible;
            btn.IsEnabled = false;

            // Each picker may replace what the user typed with a valid element before its codes
            // are read for the range checks below.
            await SearchAproxProductContext.ValidateOrReplaceWithValidElement();
            await SearchAproxSupplierContext.ValidateOrReplaceWithValidElement();

            // The checks short-circuit in order: date range first, then product codes, then
            // supplier codes, with a label naming the failing range. Any failure re-enables the
            // button, hides cancel, clears ExecutingReport and re-queries CanExecute.
            if (!IsValidRangeDate(InitialDate, FinalDate) ||
            !IsValidRangeCode(SearchAproxProductContext.SearchSelectInitial.Code, SearchAproxProductContext.SearchSelectFinal.Code, "Productos") ||
            !IsValidRangeCode(SearchAproxSupplierContext.SearchSelectInitial.Code, SearchAproxSupplierContext.SearchSelectFinal.Code, "Proveedores"))
            {
                btn.IsEnabled = true;
                IsCancelVisibility = Visibility.Collapsed;
                ExecutingReport = false;
                // Forces WPF to ask CanExeReport again now that ExecutingReport is false; without
                // it the button may stay disabled until the next input event.
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            // Default folder for the save dialog: a "Reportes Tablero" subfolder of the company
            // route setting, created if it does not exist.
            string carpeta = Settings.Default.CompanyRoute + "\\Reportes Tablero";

            if (!Directory.Exists(carpeta))
                Directory.CreateDirectory(carpeta);

            // forma encodes layout and grouping for the file name; for example, summarized with
            // supplier grouping gives "Resumido_Proveedor". If neither layout flag is set it stays
            // empty and the name gets an empty segment.
            string forma = string.Empty;
            if (IsChecked_Form_Summarized)
            {
                if (IsChecked_Grouped_Product)
                    forma = "Resumido_Producto";
                else if (IsChecked_Grouped_Supplier)
                    forma = "Resumido_Proveedor";

            }
            else if (IsChecked_Form_Detailed)
            {
                if (IsChecked_Grouped_Product)
                    forma = "Detallado_Producto";
                else if (IsChecked_Grouped_Supplier)
                    forma = "Detallado_Proveedor";
            }

            // The suggested name joins forma and both range dates as dd-MM-yyyy, for example
            // ReporteCompras_Detallado_Producto_<initial>_<final>. The filter limits the choice to
            // .xlsx.
            FileDialog dialogSave = new SaveFileDialog
            {
                InitialDirectory = carpeta,
                DefaultExt = ".xlsx",
                Filter = "Libros de Excel (.xlsx)|*.xlsx",
                FileName = string.Format("ReporteCompras_{0}_{1:dd-MM-yyyy}_{2:dd-MM-yyyy}", forma,
                    InitialDate, FinalDate)
            };
            // ShowDialog returns bool?. A cancelled dialog skips generation and falls through to
            // the UI reset at the end.
            if ((bool)dialogSave.ShowDialog())
            {
                // An existing target must be replaceable. If ArchivoAbierto reports it open, the
                // run stops with a warning and the same UI restore as a validation failure;
                // otherwise the file is deleted before the new workbook is written.
                if (File.Exists(dialogSave.FileName))
                {
                    if (ArchivoAbierto(new FileInfo(dialogSave.FileName)))
                    {
                        MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado",
                            "Excel", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        btn.IsEnabled = true;
                        IsCancelVisibility = Visibility.Collapsed;
                        ExecutingReport = false;

                        CommandManager.InvalidateRequerySuggested();
                        return;
                    }
                    else
                        File.Delete(dialogSave.FileName);
                }

                try
                {
                    // Generation receives the snapshots taken at the start, not the live
                    // properties.
                    await GenerateReportAsync(dialogSave.FileName, IsChecked_Grouped_Product, IsChecked_Grouped_Supplier, IsChecked_Form_Detailed, IsChecked_Form_Summarized, listOfDocumentPlus, listOfMovementPlus);
                    // Reached only when generation did not throw; the saved file is opened with
                    // the shell's default handler for its extension.
                    Process.Start(dialogSave.FileName);

                }
                catch (Exception ex)
                {
                    // Failures after a cancel request are swallowed silently. Any other failure is
                    // logged with the method tag and message, shown to the user, and followed by a
                    // request for the Excel application to quit.
                    if (!CancelTokenGlobal.Token.IsCancellationRequested)
                    {
                        Configuracion.GuardarError($"TrowIn: PurchaseReport.ExecuteReportCommand\tErrorMessage:{ex.Message}");
                        MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo", "Error en generación de excel");

                        app.Quit();
                    }
                }
                finally
                {
                    //Ref: https://www.reddit.com/r/Cplusplus/comments/i3n32p/excel_wont_close_after_open_it_with_c/
                    Marshal.ReleaseComObject(wb);
                    wb = null;

                    // The application wrapper is released after the workbook, and both fields are
                    // nulled. This happens on success and on failure, so this view model keeps no
                    // live COM reference once a save attempt ends.
                    Marshal.ReleaseComObject(app);
                    app = null;
                }
            }

            // Common exit: restores the button, progress label and visibility, cursor override and
            // cancel button, clears the running flag and forces command re-evaluation.
            btn.IsEnabled = true;
            DescriptionLabelProgress = "";
            // Setting the override to null returns the cursor to what each element normally shows.
            Mouse.OverrideCursor = null;
            IsCancelVisibility = Visibility.Collapsed;
            VisibilityProgress = Visibility.Collapsed;
            ExecutingReport = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Writes the movements to the shared worksheet ws in the layout chosen by the flags, then
        /// saves the shared workbook wb to path and closes it. Data always comes from
        /// ListMovementsDetail and starts at row 0. If no layout flag is set, nothing is written,
        /// but the workbook is still saved. The parameter order is summarized, detailed, product,
        /// supplier.
        /// </summary>
        private async Task GenerateExcel(string path,
            bool IsChecked_Form_Summarized,
            bool IsChecked_Form_Detailed,
            bool IsChecked_Grouped_Product,
            bool IsChecked_Grouped_Supplier,
            List<SelectItem> listOfDocumentPlus,
            List<SelectItem> listOfMovementPlus)
        {
            // The summarized writer takes no extra-column lists; those lists only affect the
            // detailed layout.
            if (IsChecked_Form_Summarized)
            {
                if (IsChecked_Grouped_Product)
                {
                    // Arguments after the starting row are the product and supplier flags, so
                    // true, false selects product grouping.
                    await GenerateReportSummarizedAsync(ListMovementsDetail, 0, true, false);
                }
                else if (IsChecked_Grouped_Supplier)
                {
                    await GenerateReportSummarizedAsync(ListMovementsDetail, 0, false, true);
                }
            }
            else if (IsChecked_Form_Detailed)
            {
                if (IsChecked_Grouped_Product)
                {
                    // Passes the snapshot lists so the headers and values of the extra columns
                    // match what was checked when the run started.
                    await GenerateReportDetailedAsync(ListMovementsDetail, 0, true, false, listOfDocumentPlus, listOfMovementPlus);
                }
                else if (IsChecked_Grouped_Supplier)
                {
                    await GenerateReportDetailedAsync(ListMovementsDetail, 0, false, true, listOfDocumentPlus, listOfMovementPlus);
                }
            }

            // Saves only after a writer has finished filling ws.
            wb.SaveAs(path);
            // Close(0) passes a false SaveChanges value, so closing does not save again after
            // SaveAs.
            wb.Close(0);
        }

        /// <summary>
        /// Detailed layout: a title row at RowInitialValues, a styled header two rows below, then
        /// one line per movement with a blank row before each group. Both groupings write the same
        /// 33 fixed columns, and the checked extra document and movement columns follow from column
        /// 34.
        /// </summary>
        private async Task GenerateReportDetailedAsync(List<MovementDetail> ListMovementsDetail,
            int RowInitialValues, 
            bool IsChecked_Grouped_Product,
            bool IsChecked_Grouped_Supplier,
            List<SelectItem> listOfDocumentPlus,
            List<SelectItem> listOfMovementPlus)
        {
            // Last used column: 33 fixed columns plus one per checked extra. For example, 2
            // document and 3 movement extras give 38. Header styling and the width loop both run
            // up to this column.
            int MaxColumnValues = 33 + listOfDocumentPlus.Count() + listOfMovementPlus.Count();
            // Each group keeps the order in which its key first appears in ListMovementsDetail.
            // GroupBy is deferred, so only the grouping enumerated below is actually computed.
            var ListMovementsGroupedProduct = ListMovementsDetail.GroupBy(x => x.CodigoProducto);
            var ListMovementsGroupedSupplier = ListMovementsDetail.GroupBy(x => x.CodigoCliente);

            // Title cells. The month shown comes only from InitialDate, formatted as yyyy-MM.
            ws.Cells[RowInitialValues, 1].Value2 = "INVENTARIO TOTAL";
            ws.Cells[RowInitialValues, 2].Value2 = "COMPRA - VENTA - DEVOLUCION";
            ws.Cells[RowInitialValues, 3].Value2 = "MES:" + InitialDate.ToString("yyyy-MM");

            if (IsChecked_Grouped_Product)
            {
                #region Cabecera de columnas

                // The header row sits two rows below the title, leaving one empty row between
                // them. Its 33 labels line up with the value columns written for each movement.
                ws.Cells[RowInitialValues + 2, 1].Value2 = "FECHA";
                ws.Cells[RowInitialValues + 2, 2].Value2 = "DOCUMENTO";
                ws.Cells[RowInitialValues + 2, 3].Value2 = "NIT";
                ws.Cells[RowInitialValues + 2, 4].Value2 = "RAZON";
                ws.Cells[RowInitialValues + 2, 5].Value2 = "REFERENCIA ARTICULO";
                ws.Cells[RowInitialValues + 2, 6].Value2 = "NOMBRE DEL ARTICULO";
                ws.Cells[RowInitialValues + 2, 7].Value2 = "CANTIDAD";
                ws.Cells[RowInitialValues + 2, 8].Value2 = "UNIDAD";
                ws.Cells[RowInitialValues + 2, 9].Value2 = "PRESENTACION";
                ws.Cells[RowInitialValues + 2, 10].Value2 = "VALOR TOTAL";
                ws.Cells[RowInitialValues + 2, 11].Value2 = "FAC.ORIGEN";
                ws.Cells[RowInitialValues + 2, 12].Value2 = "COSTO UNITARIO";
                ws.Cells[RowInitialValues + 2, 13].Value2 = "VENDEDOR";
                ws.Cells[RowInitialValues + 2, 14].Value2 = "FECHA DOC. ORIGEN";
                ws.Cells[RowInitialValues + 2, 15].Value2 = "EMPRESA";
                ws.Cells[RowInitialValues + 2, 16].Value2 = "COSTO TOTAL";
                ws.Cells[RowInitialValues + 2, 17].Value2 = "REFORMA1";
                ws.Cells[RowInitialValues + 2, 18].Value2 = "REFORMA2";
                ws.Cells[RowInitialValues + 2, 19].Value2 = "MARGEN";
                ws.Cells[RowInitialValues + 2, 20].Value2 = "EQUIVALENCIA";
                ws.Cells[RowInitialValues + 2, 21].Value2 = "NOMBRE DEPARTAMENTO";
                ws.Cells[RowInitialValues + 2, 22].Value2 = "NOMBRE CIUDAD";
                ws.Cells[RowInitialValues + 2, 23].Value2 = "HORA";
                ws.Cells[RowInitialValues + 2, 24].Value2 = "NOMBRE LABORATORIO";
                ws.Cells[RowInitialValues + 2, 25].Value2 = "NOMBRE LINEA";
                ws.Cells[RowInitialValues + 2, 26].Value2 = "NOMBRE FORMA FARMACEUTICA";
                ws.Cells[RowInitialValues + 2, 27].Value2 = "NOMBRE CIUDAD ENVÍO";
                ws.Cells[RowInitialValues + 2, 28].Value2 = "NOMBRE ENVIAR A";
                ws.Cells[RowInitialValues + 2, 29].Value2 = "SERIAL CUF";
                ws.Cells[RowInitialValues + 2, 30].Value2 = "PRINCIPIO ACTIVO";
                ws.Cells[RowInitialValues + 2, 31].Value2 = "NOMBRE CONCEPTO";
                ws.Cells[RowInitialValues + 2, 32].Value2 = "NOMBRE ALMACEN";
                ws.Cells[RowInitialValues + 2, 33].Value2 = "DOCUMENTO REF";

                // Recorrido de columnas extra documento - movimiento
                SetColumnsCabeceraExtraDocMov(listOfDocumentPlus, listOfMovementPlus, RowInitialValues);

                // Fill, white font and bold run from column 1 to MaxColumnValues, so the
                // extra-column headers get the same style as the fixed ones.
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, MaxColumnValues]].Interior.Color = Color.FromArgb(141, 180, 226);
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, MaxColumnValues]].Font.Color = (int)XlRgbColor.rgbWhite;
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, MaxColumnValues]].Font.Bold = true;
                #endregion
            }
            else if (IsChecked_Grouped_Supplier)
            {
                #region Cabecera de columnas

                // Same header as the product grouping; the grouping only changes how the rows
                // below are grouped.
                ws.Cells[RowInitialValues + 2, 1].Value2 = "FECHA";
                ws.Cells[RowInitialValues + 2, 2].Value2 = "DOCUMENTO";
                ws.Cells[RowInitialValues + 2, 3].Value2 = "NIT";
                ws.Cells[RowInitialValues + 2, 4].Value2 = "RAZON";
                ws.Cells[RowInitialValues + 2, 5].Value2 = "REFERENCIA ARTICULO";
                ws.Cells[RowInitialValues + 2, 6].Value2 = "NOMBRE DEL ARTICULO";
                ws.Cells[RowInitialValues + 2, 7].Value2 = "CANTIDAD";
                ws.Cells[RowInitialValues + 2, 8].Value2 = "UNIDAD";
                ws.Cells[RowInitialValues + 2, 9].Value2 = "PRESENTACION";
                ws.Cells[RowInitialValues + 2, 10].Value2 = "VALOR TOTAL";
                ws.Cells[RowInitialValues + 2, 11].Value2 = "FAC.ORIGEN";
                ws.Cells[RowInitialValues + 2, 12].Value2 = "COSTO UNITARIO";
                ws.Cells[RowInitialValues + 2, 13].Value2 = "VENDEDOR";
                ws.Cells[RowInitialValues + 2, 14].Value2 = "FECHA DOC. ORIGEN";
                ws.Cells[RowInitialValues + 2, 15].Value2 = "EMPRESA";
                ws.Cells[RowInitialValues + 2, 16].Value2 = "COSTO TOTAL";
                ws.Cells[RowInitialValues + 2, 17].Value2 = "REFORMA1";
                ws.Cells[RowInitialValues + 2, 18].Value2 = "REFORMA2";
                ws.Cells[RowInitialValues + 2, 19].Value2 = "MARGEN";
                ws.Cells[RowInitialValues + 2, 20].Value2 = "EQUIVALENCIA";
                ws.Cells[RowInitialValues + 2, 21].Value2 = "NOMBRE DEPARTAMENTO";
                ws.Cells[RowInitialValues + 2, 22].Value2 = "NOMBRE CIUDAD";
                ws.Cells[RowInitialValues + 2, 23].Value2 = "HORA";
                ws.Cells[RowInitialValues + 2, 24].Value2 = "NOMBRE LABORATORIO";
                ws.Cells[RowInitialValues + 2, 25].Value2 = "NOMBRE LINEA";
                ws.Cells[RowInitialValues + 2, 26].Value2 = "NOMBRE FORMA FARMACEUTICA";
                ws.Cells[RowInitialValues + 2, 27].Value2 = "NOMBRE CIUDAD ENVÍO";
                ws.Cells[RowInitialValues + 2, 28].Value2 = "NOMBRE ENVIAR A";
                ws.Cells[RowInitialValues + 2, 29].Value2 = "SERIAL CUF";
                ws.Cells[RowInitialValues + 2, 30].Value2 = "PRINCIPIO ACTIVO";
                ws.Cells[RowInitialValues + 2, 31].Value2 = "NOMBRE CONCEPTO";
                ws.Cells[RowInitialValues + 2, 32].Value2 = "NOMBRE ALMACEN";
                ws.Cells[RowInitialValues + 2, 33].Value2 = "DOCUMENTO REF";

                // Recorrido de columnas extra documento - movimiento
                SetColumnsCabeceraExtraDocMov(listOfDocumentPlus, listOfMovementPlus, RowInitialValues);

                // Same styling span as the product branch, up to MaxColumnValues.
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, MaxColumnValues]].Interior.Color = Color.FromArgb(141, 180, 226);
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, MaxColumnValues]].Font.Color = (int)XlRgbColor.rgbWhite;
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, MaxColumnValues]].Font.Bold = true;
                #endregion
            }


            #region Combinar Cabecera de Columnas

            // c covers the first three title cells and oRange2 the whole title row up to the last
            // column. The row's font color is set first and c is then recoloured with the header
            // blue, so the order of these two assignments decides which color those three cells
            // keep.
            Range c = ws.Range[ws.Cells[RowInitialValues, 1], ws.Cells[RowInitialValues, 3]];
            // Combinación de columnas de cabecera identificadas por VB
            Range oRange2 = ws.Range[ws.Cells[RowInitialValues, 1], ws.Cells[RowInitialValues, MaxColumnValues]];
            oRange2.Font.Color = Color.FromArgb(0);
            c.Font.Color = Color.FromArgb(141, 180, 226);
            // Bold and size 16 apply to the whole title row, including the three recoloured cells.
            oRange2.Font.Bold = true;
            oRange2.Font.Size = 16;

            #endregion

            #region Reporte Detallado

            // rowCount starts at the header row and is incremented before each write. With
            // RowInitialValues 0, the header is on row 2, the first group leaves row 3 empty and
            // its movements fill rows 4, 5 and on, and each later group again skips one row.
            int rowCount = RowInitialValues + 2;

            if (IsChecked_Grouped_Product)
            {
                foreach (var grB in ListMovementsGroupedProduct)
                {
                    grB.OrderByDescending(x => x.FechaDocumento);

                    // Blank separator row before each product group.
                    rowCount += 1;

                    foreach (var it in grB)
                    {
                        // One new row for each movement, advanced before its cells are written.
                        rowCount += 1;

                        // The document date is written as dd-MM-yyyy text, not as an Excel date
                        // value.
                        ws.Cells[rowCount, 1].Value2 = it.FechaDocumento.ToString("dd-MM-yyyy");
                        ws.Cells[rowCount, 2].Value2 = it.DocCompra;
                        ws.Cells[rowCount, 3].Value2 = it.CodigoCliente;
                        ws.Cells[rowCount, 4].Value2 = it.NombreCliente;
                        ws.Cells[rowCount, 5].Value2 = it.CodigoProducto;
                        ws.Cells[rowCount, 6].Value2 = it.NombreProducto;
                        // Movements with transaction type code 78 or 389 are written with
                        // quantity, total value and total cost negated; all other columns are
                        // copied as stored. For example, Cantidad 5 is written as -5.
                        if (it.CodigoTipoTransaccion == "78" || it.CodigoTipoTransaccion == "389")
                        {
                            ws.Cells[rowCount, 7].Value2 = it.Cantidad * -1;
                        }
                        else
                        {
                            ws.Cells[rowCount, 7].Value2 = it.Cantidad;
                        }
                        ws.Cells[rowCount, 8].Value2 = it.CodigoUnidadMedida;
                        ws.Cells[rowCount, 9].Value2 = it.Presentacion;
                        if (it.CodigoTipoTransaccion == "78" || it.CodigoTipoTransaccion == "389")
                        {
                            ws.Cells[rowCount, 10].Value2 = it.ValorTotal * -1;
                        }
                        else
                        {
                            ws.Cells[rowCount, 10].Value2 = it.ValorTotal;
                        }

                        ws.Cells[rowCount, 11].Value2 = it.NroDocumentoOrigen;
                        ws.Cells[rowCount, 12].Value2 = it.CostoUnitario;
                        ws.Cells[rowCount, 13].Value2 = it.VendedorDoc;
                        // A missing origin date leaves an empty string in the cell.
                        ws.Cells[rowCount, 14].Value2 = it.FechaDocumentoOrigen?.ToString("dd-MM-yyyy") ?? "";
                        ws.Cells[rowCount, 15].Value2 = it.CodigoEmpresa;
                        if (it.CodigoTipoTransaccion == "78" || it.CodigoTipoTransaccion == "389")
                        {
                            ws.Cells[rowCount, 16].Value2 = it.CostoTotal * -1;
                        }
                        else
                        {
                            ws.Cells[rowCount, 16].Value2 = it.CostoTotal;
                        }
                        ws.Cells[rowCount, 17].Value2 = it.CodigoReforma1;
                        ws.Cells[rowCount, 18].Value2 = it.CodigoReforma2;
                        ws.Cells[rowCount, 19].Value2 = it.Margen;
                        ws.Cells[rowCount, 20].Value2 = it.Equivalencia;
                        ws.Cells[rowCount, 21].Value2 = it.NombreDepartamento;
                        ws.Cells[rowCount, 22].Value2 = it.NombreCiudad;
                        ws.Cells[rowCount, 23].Value2 = it.Hora;
                        ws.Cells[rowCount, 24].Value2 = it.NombreLaboratorio;
                        ws.Cells[rowCount, 25].Value2 = it.NombreLinea;
                        ws.Cells[rowCount, 26].Value2 = it.NombreFormaFarm;
                        ws.Cells[rowCount, 27].Value2 = it.NombreCiudadEnvio;
                        ws.Cells[rowCount, 28].Value2 = it.EnviarACliente;
                        ws.Cells[rowCount, 29].Value2 = it.ToString("Serial_CUF");
                        ws.Cells[rowCount, 30].Value2 = it.PrincipioActivo;
                        // Concepto
                        ws.Cells[rowCount, 31].Value2 = it.NombreConcepto;
                        // Almacen del detalle
                        ws.Cells[rowCount, 32].Value2 = it.NombreAlmacen;
                        // Column 33 is the last fixed column. The helper call after it writes this
                        // movement's checked extras from column 34, in the same order as their
                        // headers.
                        ws.Cells[rowCount, 33].Value2 = it.NroDocumentoRef;


                        // Recorrido de columnas extra documento - movimiento
                        SetColumnsValuesFromDocMov(it, listOfDocumentPlus, listOfMovementPlus, 34, rowCount);

                    }
                }
            }
            else if (IsChecked_Grouped_Supplier)
            {
                // Same per-movement writing as the product branch, with groups keyed by
                // CodigoCliente instead of CodigoProducto.
                foreach (var grB in ListMovementsGroupedSupplier)
                {
                    grB.OrderByDescending(x => x.FechaDocumento);
                    // Blank separator row before each supplier group, the same step as in the
                    // product branch.
                    rowCount++;

                    foreach (var it in grB)
                    {
                        rowCount += 1;

                        ws.Cells[rowCount, 1].Value2 = it.FechaDocumento.ToString("dd-MM-yyyy");
                        ws.Cells[rowCount, 2].Value2 = it.DocCompra;
                        ws.Cells[rowCount, 3].Value2 = it.CodigoCliente;
                        ws.Cells[rowCount, 4].Value2 = it.NombreCliente;
                        ws.Cells[rowCount, 5].Value2 = it.CodigoProducto;
                        ws.Cells[rowCount, 6].Value2 = it.NombreProducto;
                        // Same sign rule: codes 78 and 389 negate quantity, and the two checks
                        // below do the same for value and cost.
                        if (it.CodigoTipoTransaccion == "78" || it.CodigoTipoTransaccion == "389")
                        {
                            ws.Cells[rowCount, 7].Value2 = it.Cantidad * -1;
                        }
                        else
                        {
                            ws.Cells[rowCount, 7].Value2 = it.Cantidad;
                        }
                        ws.Cells[rowCount, 8].Value2 = it.CodigoUnidadMedida;
                        ws.Cells[rowCount, 9].Value2 = it.Presentacion;
                        if (it.CodigoTipoTransaccion == "78" || it.CodigoTipoTransaccion == "389")
                        {
                            ws.Cells[rowCount, 10].Value2 = it.ValorTotal * -1;
                        }
                        else
                        {
                            ws.Cells[rowCount, 10].Value2 = it.ValorTotal;
                        }

                        ws.Cells[rowCount, 11].Value2 = it.NroDocumentoOrigen;
                        ws.Cells[rowCount, 12].Value2 = it.CostoUnitario;
                        ws.Cells[rowCount, 13].Value2 = it.VendedorDoc;
                        ws.Cells[rowCount, 14].Value2 = it.FechaDocumentoOrigen?.ToString("dd-MM-yyyy") ?? "";
                        ws.Cells[rowCount, 15].Value2 = it.CodigoEmpresa;
                        if (it.CodigoTipoTransaccion == "78" || it.CodigoTipoTransaccion == "389")
                        {
                            ws.Cells[rowCount, 16].Value2 = it.CostoTotal * -1;
                        }
                        else
                        {
                            ws.Cells[rowCount, 16].Value2 = it.CostoTotal;
                        }
                        ws.Cells[rowCount, 17].Value2 = it.CodigoReforma1;
                        ws.Cells[rowCount, 18].Value2 = it.CodigoReforma2;
                        ws.Cells[rowCount, 19].Value2 = it.Margen;
                        ws.Cells[rowCount, 20].Value2 = it.Equivalencia;
                        ws.Cells[rowCount, 21].Value2 = it.NombreDepartamento;
                        ws.Cells[rowCount, 22].Value2 = it.NombreCiudad;
                        ws.Cells[rowCount, 23].Value2 = it.Hora;
                        ws.Cells[rowCount, 24].Value2 = it.NombreLaboratorio;
                        ws.Cells[rowCount, 25].Value2 = it.NombreLinea;
                        ws.Cells[rowCount, 26].Value2 = it.NombreFormaFarm;
                        ws.Cells[rowCount, 27].Value2 = it.NombreCiudadEnvio;
                        ws.Cells[rowCount, 28].Value2 = it.EnviarACliente;
                        ws.Cells[rowCount, 29].Value2 = it.ToString("Serial_CUF");
                        ws.Cells[rowCount, 30].Value2 = it.PrincipioActivo;
                        // Concepto
                        ws.Cells[rowCount, 31].Value2 = it.NombreConcepto;
                        // Almacen del detalle
                        ws.Cells[rowCount, 32].Value2 = it.NombreAlmacen;
                        ws.Cells[rowCount, 33].Value2 = it.NroDocumentoRef;


                        // Recorrido de columnas extra documento - movimiento
                        SetColumnsValuesFromDocMov(it, listOfDocumentPlus, listOfMovementPlus, 34, rowCount);
                    }

                }
            }

            // Widths and number formats are applied after all rows exist, because the formatted
            // ranges end at the final rowCount.
            if (IsChecked_Grouped_Product)
            {
                #region ANCHOS DE LAS COLUMNAS

                // Fixed widths for the 33 base columns and 20 for each extra column. If any
                // assignment throws, the catch auto-fits all columns instead.
                try
                {
                    ws.Columns[1].ColumnWidth = 12;
                    ws.Columns[2].ColumnWidth = 14;
                    ws.Columns[3].ColumnWidth = 14;
                    ws.Columns[4].ColumnWidth = 36;
                    ws.Columns[5].ColumnWidth = 17;
                    ws.Columns[6].ColumnWidth = 50;
                    ws.Columns[7].ColumnWidth = 12;
                    ws.Columns[8].ColumnWidth = 10;
                    ws.Columns[9].ColumnWidth = 30;
                    ws.Columns[10].ColumnWidth = 15;
                    ws.Columns[11].ColumnWidth = 17;
                    ws.Columns[12].ColumnWidth = 15;
                    ws.Columns[13].ColumnWidth = 25;
                    ws.Columns[14].ColumnWidth = 30;
                    ws.Columns[15].ColumnWidth = 10;
                    ws.Columns[16].ColumnWidth = 15;
                    ws.Columns[17].ColumnWidth = 15;
                    ws.Columns[18].ColumnWidth = 11;
                    ws.Columns[19].ColumnWidth = 11;
                    ws.Columns[20].ColumnWidth = 12;
                    ws.Columns[21].ColumnWidth = 12;
                    ws.Columns[22].ColumnWidth = 10;
                    ws.Columns[23].ColumnWidth = 70;
                    ws.Columns[24].ColumnWidth = 30;
                    ws.Columns[25].ColumnWidth = 45;
                    ws.Columns[26].ColumnWidth = 30;
                    ws.Columns[27].ColumnWidth = 30;
                    ws.Columns[28].ColumnWidth = 30;
                    ws.Columns[29].ColumnWidth = 20;
                    ws.Columns[30].ColumnWidth = 30;
                    ws.Columns[31].ColumnWidth = 25;
                    ws.Columns[32].ColumnWidth = 22;
                    ws.Columns[33].ColumnWidth = 22;

                    // Extra columns run from 34 to MaxColumnValues; with no extras checked the
                    // loop body never runs.
                    for (int ii = 34; ii <= MaxColumnValues; ii++)
                    {
                        ws.Columns[ii].ColumnWidth = 20;
                    }
                }
                catch (Exception)
                {
                    ws.Columns.AutoFit();
                }
                #endregion

                #region Fomato númerico
                // Ranges run from the header row to the last written row, so the header cell is
                // included. With RowInitialValues 0 and a last row of 40, this gives "G2:G40".
                // Column G is 7, the quantity.
                string rangeProd = $"G{RowInitialValues + 2}:G{rowCount}";
                Range XFormatQuantity = ws.Range[rangeProd, Type.Missing];
                // NumberFormatLocal is read in the user's locale, so the separators in this
                // pattern are taken as the local ones. Quantities are also right-aligned.
                XFormatQuantity.NumberFormatLocal = "###.##0,00";
                XFormatQuantity.HorizontalAlignment = XlHAlign.xlHAlignRight;

                // AJ is column 36, the third extra column when at least three extras are checked;
                // it receives the same numeric format.
                string rangePlus = $"AJ{RowInitialValues + 2}:AJ{rowCount}";
                Range XFormatOtherQuantity = ws.Range[rangePlus, Type.Missing];
                XFormatOtherQuantity.NumberFormatLocal = "###.##0,00";
                XFormatOtherQuantity.HorizontalAlignment = XlHAlign.xlHAlignRight;


                // J, L and P are columns 10, 12 and 16: total value, unit cost and total cost.
                Range XFormatDecimal = ws.Range[$"J{RowInitialValues + 2}:J{rowCount}", Type.Missing];
                XFormatDecimal.NumberFormatLocal = "###.##0,00";
                XFormatDecimal.HorizontalAlignment = XlHAlign.xlHAlignRight;

                    Range XFormatDecimal2 = ws.Range[$"L{RowInitialValues + 2}:L{rowCount}", Type.Missing];
                XFormatDecimal2.NumberFormatLocal = "###.##0,00";
                XFormatDecimal2.HorizontalAlignment = XlHAlign.xlHAlignRight;

                    Range XFormatDecimal3 = ws.Range[$"P{RowInitialValues + 2}:P{rowCount}", Type.Missing];
                XFormatDecimal3.NumberFormatLocal = "###.##0,00";
                XFormatDecimal3.HorizontalAlignment = XlHAlign.xlHAlignRight;

                // Recorrido de columnas extra documento - movimiento
                SetColumnsValuesDocMov(listOfDocumentPlus, listOfMovementPlus, RowInitialValues, rowCount);

                #endregion Fomato númerico
            }
            else if (IsChecked_Grouped_Supplier)
            {
                #region ANCHOS DE LAS COLUMNAS

                // Same widths and fallback as the product branch.
                try
                {
                    ws.Columns[1].ColumnWidth = 12;
                    ws.Columns[2].ColumnWidth = 14;
                    ws.Columns[3].ColumnWidth = 14;
                    ws.Columns[4].ColumnWidth = 36;
                    ws.Columns[5].ColumnWidth = 17;
                    ws.Columns[6].ColumnWidth = 50;
                    ws.Columns[7].ColumnWidth = 12;
                    ws.Columns[8].ColumnWidth = 10;
                    ws.Columns[9].ColumnWidth = 30;
                    ws.Columns[10].ColumnWidth = 15;
                    ws.Columns[11].ColumnWidth = 17;
                    ws.Columns[12].ColumnWidth = 15;
                    ws.Columns[13].ColumnWidth = 25;
                    ws.Columns[14].ColumnWidth = 30;
                    ws.Columns[15].ColumnWidth = 10;
                    ws.Columns[16].ColumnWidth = 15;
                    ws.Columns[17].ColumnWidth = 15;
                    ws.Columns[18].ColumnWidth = 11;
                    ws.Columns[19].ColumnWidth = 11;
                    ws.Columns[20].ColumnWidth = 12;
                    ws.Columns[21].ColumnWidth = 12;
                    ws.Columns[22].ColumnWidth = 10;
                    ws.Columns[23].ColumnWidth = 70;
                    ws.Columns[24].ColumnWidth = 30;
                    ws.Columns[25].ColumnWidth = 45;
                    ws.Columns[26].ColumnWidth = 30;
                    ws.Columns[27].ColumnWidth = 30;
                    ws.Columns[28].ColumnWidth = 30;
                    ws.Columns[29].ColumnWidth = 20;
                    ws.Columns[30].ColumnWidth = 30;
                    ws.Columns[31].ColumnWidth = 25;
                    ws.Columns[32].ColumnWidth = 22;
                    ws.Columns[33].ColumnWidth = 22;

                    // Same 20-wide loop over the extra columns.
                    for (int ii = 34; ii <= MaxColumnValues; ii++)
                    {
                        ws.Columns[ii].ColumnWidth = 20;
                    }
                }
                catch (Exception)
                {
                    ws.Columns.AutoFit();
                }
                #endregion

                #region Fomato númerico
                // Same numeric formatting as the product branch, over columns G, AJ, J, L and P.
                string rangeP = $"G{RowInitialValues + 2}:G{rowCount}";
                Range XFormatQuantity = ws.Range[rangeP, Type.Missing];
                XFormatQuantity.NumberFormatLocal = "###.##0,00";
                XFormatQuantity.HorizontalAlignment = XlHAlign.xlHAlignRight;

                string rangePlus = $"AJ{RowInitialValues + 2}:AJ{rowCount}";
                Range XFormatOtherQuantity = ws.Range[rangePlus, Type.Missing];
                XFormatOtherQuantity.NumberFormatLocal = "###.##0,00";
                XFormatOtherQuantity.HorizontalAlignment = XlHAlign.xlHAlignRight;


                Range XFormatDecimal = ws.Range[$"J{RowInitialValues + 2}:J{rowCount}", Type.Missing];
                XFormatDecimal.NumberFormatLocal = "###.##0,00";
                XFormatDecimal.HorizontalAlignment = XlHAlign.xlHAlignRight;

                Range XFormatDecimal2 = ws.Range[$"L{RowInitialValues + 2}:L{rowCount}", Type.Missing];
                XFormatDecimal2.NumberFormatLocal = "###.##0,00";
                XFormatDecimal2.HorizontalAlignment = XlHAlign.xlHAlignRight;

                Range XFormatDecimal3 = ws.Range[$"P{RowInitialValues + 2}:P{rowCount}", Type.Missing];
                XFormatDecimal3.NumberFormatLocal = "###.##0,00";
                XFormatDecimal3.HorizontalAlignment = XlHAlign.xlHAlignRight;


                // Recorrido de columnas extra documento - movimiento
                SetColumnsValuesDocMov(listOfDocumentPlus, listOfMovementPlus, RowInitialValues, rowCount);

                #endregion Fomato númerico
            }
            #endregion
        }

        /// <summary>
        /// Summarized layout: the same title row and a 23-column header, then one line per group
        /// instead of one per movement. Descriptive columns come from the group's first movement,
        /// while quantity and value are aggregated over the whole group.
        /// </summary>
        private async Task GenerateReportSummarizedAsync(List<MovementDetail> ListMovementsDetail, 
            int RowInitialValues, 
            bool IsChecked_Grouped_Product, 
            bool IsChecked_Grouped_Supplier)
        {
            // Groups by product code or by customer code; only the branch chosen by the flags
            // enumerates its grouping.
            var ListMovementsGroupedProduct = ListMovementsDetail.GroupBy(x => x.CodigoProducto);
            var ListMovementsGroupedSupplier = ListMovementsDetail.GroupBy(x => x.CodigoCliente);

            // Same title text and month source as the detailed layout.
            ws.Cells[RowInitialValues, 1].Value2 = "INVENTARIO TOTAL";
            ws.Cells[RowInitialValues, 2].Value2 = "COMPRA - VENTA - DEVOLUCION";
            ws.Cells[RowInitialValues, 3].Value2 = "MES:" + InitialDate.ToString("yyyy-MM");

            if (IsChecked_Grouped_Product)
            {
                #region Cabecera de Columnas

                // The first 23 labels of the detailed header; this layout has no extra columns.
                ws.Cells[RowInitialValues + 2, 1].Value2 = "FECHA";
                ws.Cells[RowInitialValues + 2, 2].Value2 = "DOCUMENTO";
                ws.Cells[RowInitialValues + 2, 3].Value2 = "NIT";
                ws.Cells[RowInitialValues + 2, 4].Value2 = "RAZON";
                ws.Cells[RowInitialValues + 2, 5].Value2 = "REFERENCIA ARTICULO";
                ws.Cells[RowInitialValues + 2, 6].Value2 = "NOMBRE DEL ARTICULO";
                ws.Cells[RowInitialValues + 2, 7].Value2 = "CANTIDAD";
                ws.Cells[RowInitialValues + 2, 8].Value2 = "UNIDAD";
                ws.Cells[RowInitialValues + 2, 9].Value2 = "PRESENTACION";
                ws.Cells[RowInitialValues + 2, 10].Value2 = "VALOR  TOTAL";
                ws.Cells[RowInitialValues + 2, 11].Value2 = "FAC.ORIGEN";
                ws.Cells[RowInitialValues + 2, 12].Value2 = "COSTO UNIT";
                ws.Cells[RowInitialValues + 2, 13].Value2 = "VENDEDOR";
                ws.Cells[RowInitialValues + 2, 14].Value2 = "FECHA DOC. ORIGEN";
                ws.Cells[RowInitialValues + 2, 15].Value2 = "EMPRESA";
                ws.Cells[RowInitialValues + 2, 16].Value2 = "VALOR";
                ws.Cells[RowInitialValues + 2, 17].Value2 = "REFORMA1";
                ws.Cells[RowInitialValues + 2, 18].Value2 = "REFORMA2";
                ws.Cells[RowInitialValues + 2, 19].Value2 = "MARGEN";
                ws.Cells[RowInitialValues + 2, 20].Value2 = "EQUIVALENCIA";
                ws.Cells[RowInitialValues + 2, 21].Value2 = "NOMBRE DEPARTAMENTO";
                ws.Cells[RowInitialValues + 2, 22].Value2 = "NOMBRE CIUDAD";
                ws.Cells[RowInitialValues + 2, 23].Value2 = "HORA";

                // Styling stops at column 23, the last summary column.
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, 23]].Interior.Color = Color.FromArgb(141, 180, 226);
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, 23]].Font.Color = (int)XlRgbColor.rgbWhite;
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, 23]].Font.Bold = true;
                #endregion
            }
            else if (IsChecked_Grouped_Supplier)
            {
                #region Cabecera de Columnas

                // Supplier-grouping header over the same 23 columns.
                ws.Cells[RowInitialValues + 2, 1].Value2 = "FECHA";
                ws.Cells[RowInitialValues + 2, 2].Value2 = "DOCUMENTO";
                ws.Cells[RowInitialValues + 2, 3].Value2 = "NIT";
                ws.Cells[RowInitialValues + 2, 4].Value2 = "RAZON";
                ws.Cells[RowInitialValues + 2, 5].Value2 = "REFERENCIA ARTICULO";
                ws.Cells[RowInitialValues + 2, 6].Value2 = "NOMBRE DEL ARTICULO";
                ws.Cells[RowInitialValues + 2, 7].Value2 = "CANTIDAD";
                ws.Cells[RowInitialValues + 2, 8].Value2 = "UNIDAD";
                ws.Cells[RowInitialValues + 2, 9].Value2 = "PRESENTACION";
                ws.Cells[RowInitialValues + 2, 10].Value2 = "VALOR TOTAL";
                ws.Cells[RowInitialValues + 2, 11].Value2 = "FAC.ORIGEN";
                ws.Cells[RowInitialValues + 2, 12].Value2 = "COSTO UNIT";
                ws.Cells[RowInitialValues + 2, 13].Value2 = "VENDEDOR";
                ws.Cells[RowInitialValues + 2, 14].Value2 = "FECHA DOC. ORIGEN";
                ws.Cells[RowInitialValues + 2, 15].Value2 = "EMPRESA";
                ws.Cells[RowInitialValues + 2, 16].Value2 = "VALOR";
                ws.Cells[RowInitialValues + 2, 17].Value2 = "REFORMA1";
                ws.Cells[RowInitialValues + 2, 18].Value2 = "REFORMA2";
                ws.Cells[RowInitialValues + 2, 19].Value2 = "MARGEN";
                ws.Cells[RowInitialValues + 2, 20].Value2 = "EQUIVALENCIA";
                ws.Cells[RowInitialValues + 2, 21].Value2 = "NOMBRE DEPARTAMENTO";
                ws.Cells[RowInitialValues + 2, 22].Value2 = "NOMBRE CIUDAD";
                ws.Cells[RowInitialValues + 2, 23].Value2 = "HORA";

                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, 23]].Interior.Color = Color.FromArgb(141, 180, 226);
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, 23]].Font.Color = (int)XlRgbColor.rgbWhite;
                ws.Range[ws.Cells[RowInitialValues + 2, 1], ws.Cells[RowInitialValues + 2, 23]].Font.Bold = true;
                #endregion
            }


            // Combinación de Columnas

            Range c = ws.Range[ws.Cells[RowInitialValues, 1], ws.Cells[RowInitialValues, 3]];
            // Title styling over columns 1 to 23, with the first three cells recoloured after the
            // whole row, as in the detailed layout.
            Range oRange2 = ws.Range[ws.Cells[RowInitialValues, 1], ws.Cells[RowInitialValues, 23]];
            oRange2.Font.Color = Color.FromArgb(0);
            c.Font.Color = Color.FromArgb(141, 180, 226);
            oRange2.Font.Bold = true;
            oRange2.Font.Size = 16;

            #region Reporte Resumido

            // rowCount starts at the header row, the same starting point as in the detailed
            // layout.
            int rowCount = RowInitialValues + 2;

            if (IsChecked_Grouped_Product)
            {
                foreach (var grB in ListMovementsGroupedProduct)
                {
                    // GroupBy never yields an empty group, so Fila is always a movement. Its
                    // fields fill every column except quantity and total value.
                    var Fila = grB.FirstOrDefault();


                    // One step per group, taken before its movements are counted.
                    rowCount += 1;

                    #region Total x Producto

                    // Quantity starts as the plain sum of the group, then each movement with code
                    // 78 or 389 subtracts twice its quantity, which turns its contribution
                    // negative. For example, quantities 10 and 3 where the 3 has code 78 give 13 -
                    // 6 = 7.
                    double SumaCantidadProducto = grB.Sum(it => it.Cantidad);

                    foreach (var it in grB)
                    {
                        // rowCount also advances once per movement, so the summary line is written
                        // at the row reached after the group step plus one step per movement.
                        // Starting from row 2, a group of 3 movements writes its line on row 6.
                        rowCount += 1;
                        if (it.CodigoTipoTransaccion == "78" || it.CodigoTipoTransaccion == "389")
                        {
                            SumaCantidadProducto -= (it.Cantidad * 2);
                        }
                    }

                    // Total value is summed as stored, with no sign change by transaction code.
                    // Enumerable.Sum is checked arithmetic, so an out-of-range total throws
                    // OverflowException.
                    long ValorTotalProducto = grB.Sum(it => it.ValorTotal);

                    ws.Cells[rowCount, 1].Value2 = Fila.FechaDocumento.ToString("dd-MM-yyyy");
                    ws.Cells[rowCount, 2].Value2 = Fila.DocCompra;
                    ws.Cells[rowCount, 3].Value2 = Fila.CodigoCliente;
                    ws.Cells[rowCount, 4].Value2 = Fila.NombreCliente;
                    ws.Cells[rowCount, 5].Value2 = Fila.CodigoProducto;
                    ws.Cells[rowCount, 6].Value2 = Fila.NombreProducto;
                    // The adjusted quantity from the loop above, not a value of Fila.
                    ws.Cells[rowCount, 7].Value2 = SumaCantidadProducto;
                    ws.Cells[rowCount, 8].Value2 = Fila.CodigoUnidadMedida;
                    ws.Cells[rowCount, 9].Value2 = Fila.Presentacion;

                    ws.Cells[rowCount, 10].Value2 = ValorTotalProducto;


                    ws.Cells[rowCount, 11].Value2 = Fila.NroDocumentoOrigen;
                    // Unit cost and, further down, total cost are those of the first movement, not
                    // aggregates over the group.
                    ws.Cells[rowCount, 12].Value2 = Fila.CostoUnitario;
                    ws.Cells[rowCount, 13].Value2 = Fila.VendedorDoc;
                    ws.Cells[rowCount, 14].Value2 = Fila.FechaDocumentoOrigen?.ToString("dd-MM-yyyy") ?? "";
                    ws.Cells[rowCount, 15].Value2 = Fila.CodigoEmpresa;
                    ws.Cells[rowCount, 16].Value2 = Fila.CostoTotal;
                    ws.Cells[rowCount, 17].Value2 = Fila.CodigoReforma1;
                    ws.Cells[rowCount, 18].Value2 = Fila.CodigoReforma2;
                    ws.Cells[rowCount, 19].Value2 = Fila.Margen;
                    ws.Cells[rowCount, 20].Value2 = Fila.Equivalencia;
                    ws.Cells[rowCount, 21].Value2 = Fila.NombreDepartamento;
                    ws.Cells[rowCount, 22].Value2 = Fila.NombreCiudad;
                    ws.Cells[rowCount, 23].Value2 = Fila.Hora;
                    #endregion
                }
            }
            else if (IsChecked_Grouped_Supplier)
            {
                // Same summary logic per CodigoCliente group.
                foreach (var grB in ListMovementsGroupedSupplier)
                {
                    var Fila = grB.FirstOrDefault();

                    rowCount += 1;

                    #region Total x Supplier

                    // Same quantity rule: plain sum, minus twice each quantity with code 78 or
                    // 389.
                    double SumaCantidadSupplier = grB.Sum(it => it.Cantidad);

                    foreach (var it in grB)
                    {
                        // Same row advance: the group step plus one per movement before the line
                        // is written.
                        rowCount += 1;
                        if (it.CodigoTipoTransaccion == "78" || it.CodigoTipoTransaccion == "389")
                        {
                            SumaCantidadSupplier -= (it.Cantidad * 2);
                        }
                    }

                    // Value summed as stored, with the same checked overflow behaviour.
                    long ValorTotalSupplier = grB.Sum(it => it.ValorTotal);

                    // Product and document columns come from the group's first movement, so in
                    // this grouping they describe only that one movement.
                    ws.Cells[rowCount, 1].Value2 = Fila.FechaDocumento.ToString("dd-MM-yyyy");
                    ws.Cells[rowCount, 2].Value2 = Fila.DocCompra;
                    ws.Cells[rowCount, 3].Value2 = Fila.CodigoCliente;
                    ws.Cells[rowCount, 4].Value2 = Fila.NombreCliente;
                    ws.Cells[rowCount, 5].Value2 = Fila.CodigoProducto;
                    ws.Cells[rowCount, 6].Value2 = Fila.NombreProducto;
                    ws.Cells[rowCount, 7].Value2 = SumaCantidadSupplier;
                    ws.Cells[rowCount, 8].Value2 = Fila.CodigoUnidadMedida;
                    ws.Cells[rowCount, 9].Value2 = Fila.Presentacion;

                    ws.Cells[rowCount, 10].Value2 = ValorTotalSupplier;

                    ws.Cells[rowCount, 11].Value2 = Fila.NroDocumentoOrigen;
                    ws.Cells[rowCount, 12].Value2 = Fila.CostoUnitario;
                    ws.Cells[rowCount, 13].Value2 = Fila.VendedorDoc;
                    ws.Cells[rowCount, 14].Value2 = Fila.FechaDocumentoOrigen?.ToString("dd-MM-yyyy") ?? "";
                    ws.Cells[rowCount, 15].Value2 = Fila.CodigoEmpresa;
                    ws.Cells[rowCount, 16].Value2 = Fila.CostoTotal;
                    ws.Cells[rowCount, 17].Value2 = Fila.CodigoReforma1;
                    ws.Cells[rowCount, 18].Value2 = Fila.CodigoReforma2;
                    ws.Cells[rowCount, 19].Value2 = Fila.Margen;
                    ws.Cells[rowCount, 20].Value2 = Fila.Equivalencia;
                    ws.Cells[rowCount, 21].Value2 = Fila.NombreDepartamento;
                    ws.Cells[rowCount, 22].Value2 = Fila.NombreCiudad;
                    ws.Cells[rowCount, 23].Value2 = Fila.Hora;
                    #endregion
                }
            }

            // Widths cover only the 23 summary columns.
            if (IsChecked_Grouped_Product)
            {
                #region ANCHOS DE LAS COLUMNAS

                // Any failure while setting widths falls back to auto-fitting all columns.
                try
                {
                    ws.Columns[1].ColumnWidth = 12;
                    ws.Columns[2].ColumnWidth = 14;
                    ws.Columns[3].ColumnWidth = 14;
                    ws.Columns[4].ColumnWidth = 36;
                    ws.Columns[5].ColumnWidth = 17;
                    ws.Columns[6].ColumnWidth = 50;
                    ws.Columns[7].ColumnWidth = 12;
                    ws.Columns[8].ColumnWidth = 10;
                    ws.Columns[9].ColumnWidth = 30;
                    ws.Columns[10].ColumnWidth = 15;
                    ws.Columns[11].ColumnWidth = 17;
                    ws.Columns[12].ColumnWidth = 15;
                    ws.Columns[13].ColumnWidth = 25;
                    ws.Columns[14].ColumnWidth = 30;
                    ws.Columns[15].ColumnWidth = 10;
                    ws.Columns[16].ColumnWidth = 15;
                    ws.Columns[17].ColumnWidth = 15;
                    ws.Columns[18].ColumnWidth = 11;
                    ws.Columns[19].ColumnWidth = 11;
                    ws.Columns[20].ColumnWidth = 12;
                    ws.Columns[21].ColumnWidth = 12;
                    ws.Columns[22].ColumnWidth = 10;
                    ws.Columns[23].ColumnWidth = 70;
                }
                catch (Exception)
                {
                    ws.Columns.AutoFit();
                }
                #endregion

                #region Formato númerico
                // Format ranges start at the header row and end at the final rowCount, which is
                // the row of the last summary line written. G is quantity, J value, L unit cost
                // and P cost.
                Range XFormatQuantity = ws.Range[$"G{RowInitialValues + 2}:G{rowCount}", Type.Missing];
                XFormatQuantity.NumberFormatLocal = "###.##0,00";
                XFormatQuantity.HorizontalAlignment = XlHAlign.xlHAlignRight;

                Range XFormatDecimal = ws.Range[$"J{RowInitialValues + 2}:J{rowCount}", Type.Missing];
                XFormatDecimal.NumberFormatLocal = "###.##0,00";
                XFormatDecimal.HorizontalAlignment = XlHAlign.xlHAlignRight;

                Range XFormatDecimal2 = ws.Range[$"L{RowInitialValues + 2}:L{rowCount}", Type.Missing];
                XFormatDecimal2.NumberFormatLocal = "###.##0,00";
                XFormatDecimal2.HorizontalAlignment = XlHAlign.xlHAlignRight;

                Range XFormatDecimal3 = ws.Range[$"P{RowInitialValues + 2}:P{rowCount}", Type.Missing];
                XFormatDecimal3.NumberFormatLocal = "###.##0,00";
                XFormatDecimal3.HorizontalAlignment = XlHAlign.xlHAlignRight;


                #endregion Formato númerico

            }
            else if (IsChecked_Grouped_Supplier)
            {

                #region ANCHOS DE LAS COLUMNAS

                // Same widths and AutoFit fallback as the product branch.
                try
                {
                    ws.Columns[1].ColumnWidth = 12;
                    ws.Columns[2].ColumnWidth = 14;
                    ws.Columns[3].ColumnWidth = 14;
                    ws.Columns[4].ColumnWidth = 36;
                    ws.Columns[5].ColumnWidth = 17;
                    ws.Columns[6].ColumnWidth = 50;
                    ws.Columns[7].ColumnWidth = 12;
                    ws.Columns[8].ColumnWidth = 10;
                    ws.Columns[9].ColumnWidth = 30;
                    ws.Columns[10].ColumnWidth = 15;
                    ws.Columns[11].ColumnWidth = 17;
                    ws.Columns[12].ColumnWidth = 15;
                    ws.Columns[13].ColumnWidth = 25;
                    ws.Columns[14].ColumnWidth = 30;
                    ws.Columns[15].ColumnWidth = 10;
                    ws.Columns[16].ColumnWidth = 15;
                    ws.Columns[17].ColumnWidth = 15;
                    ws.Columns[18].ColumnWidth = 11;
                    ws.Columns[19].ColumnWidth = 11;
                    ws.Columns[20].ColumnWidth = 12;
                    ws.Columns[21].ColumnWidth = 12;
                    ws.Columns[22].ColumnWidth = 10;
                    ws.Columns[23].ColumnWidth = 70;
                }
                catch (Exception)
                {
                    ws.Columns.AutoFit();
                }
                #endregion

                #region Formato númerico

                // Same numeric formats and alignment as the product branch.
                Range XFormatQuantity = ws.Range[$"G{RowInitialValues + 2}:G{rowCount}", Type.Missing];
                XFormatQuantity.NumberFormatLocal = "###.##0,00";
                XFormatQuantity.HorizontalAlignment = XlHAlign.xlHAlignRight;

                Range XFormatDecimal = ws.Range[$"J{RowInitialValues + 2}:J{rowCount}", Type.Missing];
                XFormatDecimal.NumberFormatLocal = "###.##0,00";
                XFormatDecimal.HorizontalAlignment = XlHAlign.xlHAlignRight;

                Range XFormatDecimal2 = ws.Range[$"L{RowInitialValues + 2}:L{rowCount}", Type.Missing];
                XFormatDecimal2.NumberFormatLocal = "###.##0,00";
                XFormatDecimal2.HorizontalAlignment = XlHAlign.xlHAlignRight;

                Range XFormatDecimal3 = ws.Range[$"P{RowInitialValues + 2}:P{rowCount}", Type.Missing];
                XFormatDecimal3.NumberFormatLocal = "###.##0,00";
                XFormatDecimal3.HorizontalAlignment = XlHAlign.xlHAlignRight;


                #endregion Formato númerico
            }
            #endregion
        }

        /// <summary>
        /// Styles a two-column block: rows MinRow to MaxRow of the column before ColumnUnit and of
        /// ColumnUnit itself get size 8 italic text. For example, ColumnUnit 9 covers columns 8 and
        /// 9. The work is synchronous and a completed task is returned; ws is passed by ref but not
        /// reassigned.
        /// </summary>
        internal static Task FormatUnitColumns(ref Worksheet ws, int MinRow, int MaxRow, int ColumnUnit)
        {
            ((Range)ws.Range[ws.Cells[MinRow, ColumnUnit - 1], ws.Cells[MaxRow, ColumnUnit]]).Font.Size = 8;
            ((Range)ws.Range[ws.Cells[MinRow, ColumnUnit - 1], ws.Cells[MaxRow, ColumnUnit]]).Font.Italic = true;

            return Task.CompletedTask;
        }
    }
}
