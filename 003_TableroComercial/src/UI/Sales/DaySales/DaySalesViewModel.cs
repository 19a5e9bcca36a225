/*
 * Drives the daily sales report screen. It loads the concepts the user can pick, decides when the
 * report command may run, asks for a target file, and then writes either a PDF table with
 * iTextSharp or an Excel workbook through Office Interop before opening the result. Both export
 * paths read rows from DocumentRepository.GetSellsDay for the selected concept IDs and the Date
 * property, and run AjustInCurrencyIfRequire on each row. The rows are then grouped by category
 * and concept, and again by payment method. Categories 1, 2 and 3 become the income, credit and
 * returns sections, and each pay code in DictionaryOf_PayWays gets its own column, with all other
 * codes summed into a final column. The ExecutingExportPDF and ExecutingExportExcel flags are
 * shared with CanExeReport so the command stays disabled while an export runs, and progress text
 * and bar state are set through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Linq;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain.ResourcesTextSharp;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Domain.ViewModelsBase;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;
using iTextSharp.text;
using iTextSharp.text.pdf;
using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;
using Application = System.Windows.Application;
using Font = iTextSharp.text.Font;
using Document = iTextSharp.text.Document;

namespace Tablero_Comercial.UI.Sales.DaySales
{
    class DaySalesViewModel : Doc_Prod_ViewModelBase
    {
        /// <summary>
        /// Set to true for the whole run of GenerateExcel and read by CanExeReport. Together with
        /// ExecutingExportPDF it keeps a second export from starting while the Excel session is
        /// still open. Each change is followed by CommandManager.InvalidateRequerySuggested so WPF
        /// re-evaluates the command.
        /// </summary>
        bool ExecutingExportExcel;
        /// <summary>
        /// Same role for GeneratePDF: true from its first step until the PDF has been written and
        /// opened.
        /// </summary>
        bool ExecutingExportPDF;
        /// <summary>
        /// Holds the concept picker. Its SelectList supplies the IDs sent to the repository, and
        /// CanExeReport looks at both SelectList and NoSelectList. It stays null until LoadAsync
        /// has finished.
        /// </summary>
        ContentConceptViewModel _ConceptContentViewModel;
        private ItemSimpleComboBox _ItemOf_ExportationComboBox;

        public ContentConceptViewModel ConceptContentViewModel
        {
            get { return _ConceptContentViewModel; }
            set
            {
                _ConceptContentViewModel = value;
                OnPropertyChanged(nameof(ConceptContentViewModel));
            }
        }
        /// <summary>
        /// Report date. GetSellsDay is queried with this property as read when an export runs. The
        /// value handed to the generators as DateOf_DataReport goes into the PDF page helper and
        /// the worksheet header. The save dialog also formats it into the default file name.
        /// </summary>
        public DateTime Date
        {
            get { return _Date; }
            set
            {
                if (_Date != value)
                {
                    _Date = value;
                }

                OnPropertyChanged(nameof(Date));
            }
        }
        /// <summary>
        /// Export choices. The IDs 1 and 2 are matched literally in CanExeReport,
        /// ExecuteReportCommandAsync and Dialog, so adding or renumbering an entry needs the same
        /// change in all three places.
        /// </summary>
        public List<ItemSimpleComboBox> ListOf_ExportationComboBox
        {
            get { return _ListOf_ExportationComboBox; }
            set
            {
                _ListOf_ExportationComboBox = value;
                OnPropertyChanged(nameof(ListOf_ExportationComboBox));
            }
        }
        /// <summary>
        /// Selected export format; the constructor sets it to the first entry, PDF. A null here
        /// disables the command in CanExeReport and leads to the no-selection message in
        /// ExecuteReportCommandAsync.
        /// </summary>
        public ItemSimpleComboBox ItemOf_ExportationComboBox
        {
            get { return _ItemOf_ExportationComboBox; }
            set
            {
                _ItemOf_ExportationComboBox = value;
                OnPropertyChanged(nameof(ItemOf_ExportationComboBox));
            }
        }

        /// <summary>
        /// Declared async void and started from the constructor, so the constructor returns before
        /// the concepts arrive. Until the assignment below runs, ConceptContentViewModel is null
        /// and CanExeReport returns false through its null-conditional checks.
        /// </summary>
        protected override async void LoadAsync()
        {
            // Fetches the concepts offered for the daily sales report; they become the choices of
            // the picker labelled Conceptos.
            var ConceptsForSalesDay = await ConceptRepository.GetConceptsSalesDay();
            ConceptContentViewModel = new ContentConceptViewModel(
                ConceptsForSalesDay, 
                new(), //Empty Epecial
                "Conceptos");
        }

        /// <summary>
        /// Starts at the current date and time. Only the date part reaches file names and headers,
        /// through the dd-MM-yyyy and dd/MM/yyyy formats.
        /// </summary>
        DateTime _Date = DateTime.Now;
        List<ItemSimpleComboBox> _ListOf_ExportationComboBox = new()
        {
            new ItemSimpleComboBox()
            {
                ID = 1,
                Description = "PDF",
            },
            new ItemSimpleComboBox()
            {
                ID = 2,
                Description = "EXCEL",
            },
        };
        /// <summary>
        /// Both repositories are created here for each view model instance. ConceptRepository feeds
        /// LoadAsync and DocumentRepository feeds the two exports.
        /// </summary>
        protected readonly IConceptRepository ConceptRepository = new ConceptRepository();
        protected readonly IDocumentRepository DocumentRepository = new DocumentRepository();

        /// <summary>
        /// Bold font for the PDF title, column headers and section totals rows.
        /// ContentRowTableReportFont below is the regular weight used for the per-concept rows.
        /// </summary>
        public Font TitlesTableReportFont = new Font(Font.FontFamily.HELVETICA, 11, Font.BOLD, BaseColor.BLACK);
        public Font ContentRowTableReportFont = new Font(Font.FontFamily.HELVETICA, 11, Font.NORMAL, BaseColor.BLACK);
        /// <summary>
        /// Pay codes that get their own report column in both PDF and Excel. Header cells and every
        /// data row enumerate this same dictionary, so labels and amounts stay in matching column
        /// order. Any PaymentMethod not listed here is added into the Otras formas de pago column.
        /// The layouts are sized for exactly five entries: ColumnsSpan has eight slots,
        /// MatrixTitles seven, and the Excel ranges run from B to H, so a new code requires
        /// widening all of them.
        /// </summary>
        private static readonly Dictionary<string, string> DictionaryOf_PayWays = new()
        {
            { "01", "Efectivo" },
            { "02", "Cheques" },
            { "03", "Transferencia" },
            { "04", "Tarjeta de crédito" },
            { "05", "Tarjeta de débito" },
        };
        /// <summary>
        /// Category keys compared against CategoryDeductedInDocSalesDay. The PDF loop walks these
        /// keys to produce its sections in this order, while the Excel path tests 1, 2 and 3
        /// directly.
        /// </summary>
        private static readonly Dictionary<int, string> DictionaryOf_DocumentGroups = new()
        {
            { 1, "Ingresos" },
            { 2, "Crédito" },
            { 3, "Devoluciones" },
        };
        /// <summary>
        /// Picks the first export entry (PDF) before the commands are created, so CanExeReport
        /// already has a format to test. It then starts the concept load without waiting for it.
        /// </summary>
        public DaySalesViewModel()
        {
            ItemOf_ExportationComboBox = ListOf_ExportationComboBox?.FirstOrDefault();

            ExeReportCommand = new ViewModelCommand(ExecuteReportCommandAsync, CanExeReport);
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
            LoadAsync();
        }
        /// <summary>
        /// Enables the report command only when every gate passes: access to the daily sales
        /// report, permission for the chosen format, no export in progress, and a loaded picker
        /// with at least one item. For example, with EXCEL chosen and A_DaySales.Excel false, the
        /// result is false even if concepts are selected.
        /// </summary>
        protected override bool CanExeReport(object param)
        {
            if (Tablero_Comercial.Domain.Authorization.A_DaySales.Access)
            {
                if ((ItemOf_ExportationComboBox?.ID == 1 && Tablero_Comercial.Domain.Authorization.A_DaySales?.PDF == true) ||
                    (ItemOf_ExportationComboBox?.ID == 2 && Tablero_Comercial.Domain.Authorization.A_DaySales?.Excel == true))
                {
                    if (!ExecutingExportExcel && !ExecutingExportPDF)
                    {
                        DateTime DateOf_DataReport = Date;
                        if (ItemOf_ExportationComboBox != null)
                        {
                            // True when NoSelectList has any item; otherwise the result is whether
                            // SelectList has any. So a picker whose concepts are all still
                            // unselected also enables the command, even though SelectList is then
                            // empty.
                            return (ConceptContentViewModel?.NoSelectList?.Any()) ?? false ? true : ConceptContentViewModel?.SelectList.Any() ?? false;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Routes the selected format to Dialog and then to the matching generator. When Dialog
        /// returns ok as false, because the dialog was cancelled or the existing file was reported
        /// as open, nothing is generated. Any other ID, or no selection at all, only shows an error
        /// box.
        /// </summary>
        protected override async void ExecuteReportCommandAsync(object param)
        {
            if (ItemOf_ExportationComboBox != null)
            {
                switch (ItemOf_ExportationComboBox?.ID)
                {
                    case 1:
                        // Dialog(1) is the PDF branch; the tuple carries the chosen path and
                        // whether to go on.
                        var (path, ok) = await Dialog(1);
                        if (!ok) break;
                        // Passes Date as DateOf_DataReport, so the page helper gets the same day
                        // used for the file name.
                        await GeneratePDF(path, Date);
                        break;

                    case 2:
                        (string excelPath, bool excelOk) = await Dialog(2);
                        if (!excelOk) break;
                        await GenerateExcel(excelPath, Date);
                        break;

                    default:
                        System.Windows.MessageBox.Show("No fue posible establecer la forma de exportación",
                            "Identificador de exportación no valido", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("No se detecto ninguna forma de exportación seleccionada",
                            "Sin selección de exportación", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Prepares the report folder under the configured CompanyRoute, shows a save dialog for
        /// the requested format, and returns the chosen path with ok set to true. An existing file
        /// at that path is removed first; when ArchivoAbierto reports it as open, the user is
        /// warned and ok is false. A cancelled dialog, or a ModeExport other than 1 or 2, returns
        /// an empty path with ok false. Nothing here is awaited for real, so it all runs on the
        /// calling thread.
        /// </summary>
        private async Task<(string path, bool ok)> Dialog(int ModeExport)
        {
            // Settings value plus a fixed subfolder. CreateDirectory runs only when the folder is
            // missing, so repeated exports reuse it.
            string DirectoryReport = Tablero_Comercial.Properties.Settings.Default.CompanyRoute + "\\Reportes Tablero";
            if (!System.IO.Directory.Exists(DirectoryReport))
            {
                System.IO.Directory.CreateDirectory(DirectoryReport);
            }
            Microsoft.Win32.FileDialog saveFileDialog;
            switch (ModeExport)
            {
                case 1:
                    // The suggested name embeds Date in dd-MM-yyyy form, so exports of the same
                    // day propose the same file and reach the existing-file branch below.
                    saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                    {
                        InitialDirectory = DirectoryReport,
                        DefaultExt = ".pdf",
                        Filter = "PDF (.pdf)|*.pdf",
                        FileName = $"VentasDelDia_Fecha_{Date:dd-MM-yyyy}"
                    };
                    if (((bool)saveFileDialog.ShowDialog()))
                    {
                        if (System.IO.File.Exists(saveFileDialog.FileName))
                        {
                            if (ArchivoAbierto(new System.IO.FileInfo(saveFileDialog.FileName)))
                            {
                                MessageBox.Show("No se puede generar documento PDF de exportación, el archivo se encuentra abierto y no puede ser remplazado",
                                 "PDF",
                                 MessageBoxButton.OK, MessageBoxImage.Warning);
                                return await Task.FromResult(("", false));
                            }
                            else
                            {
                                // The old PDF is removed once it is known not to be open, so the
                                // new document fully takes its place.
                                System.IO.File.Delete(saveFileDialog.FileName);
                            }
                        }
                        // Returns the chosen path with ok true, whether or not a file existed
                        // there before.
                        return await Task.FromResult((saveFileDialog.FileName, true));
                    }
                    break;
                case 2:
                    saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                    {
                        InitialDirectory = DirectoryReport,
                        DefaultExt = ".xlsx",
                        Filter = "Libros de Excel (.xlsx)|*.xlsx",
                        FileName = $"VentasDelDia_Fecha_{Date:dd-MM-yyyy}"
                    };
                    if (((bool)saveFileDialog.ShowDialog()))
                    {
                        if (System.IO.File.Exists(saveFileDialog.FileName))
                        {
                            if (ArchivoAbierto(new System.IO.FileInfo(saveFileDialog.FileName)))
                            {
                                MessageBox.Show("No se puede generar documento Excel de exportación, el archivo se encuentra abierto y no puede ser remplazado",
                                 "Excel",
                                 MessageBoxButton.OK, MessageBoxImage.Warning);
                                return await Task.FromResult(("", false));
                            }
                            else
                            {
                                // Removing the old workbook here means workbook.SaveAs later
                                // targets a path with no file, so Excel has nothing to ask about
                                // replacing.
                                System.IO.File.Delete(saveFileDialog.FileName);
                            }
                        }
                        return await Task.FromResult((saveFileDialog.FileName, true));
                    }
                    break;
            }
            // Reached when the dialog is cancelled or ModeExport matches neither case.
            return await Task.FromResult(("", false));
        }
        /// <summary>
        /// Multiplies by the number of points in one centimetre, 72 divided by 2.54. The margins
        /// below use 1 cm, giving about 28.35 points, and 2 cm, giving about 56.69 points.
        /// </summary>
        private static float ConvertCmToPoints(float cm)
        {
            /// 1 inch  = 72 points
            /// 1 inch  = 2.54 centimeters
            /// 1 point = 0.352778 cm
            /// 1 cm -> 28.346457 points
            return cm * 28.346457f;
        }
        /// <summary>
        /// Builds the whole report as one nine-column PdfPTable and writes it to path. The steps
        /// run in this order: mark the export as running, load and adjust the rows, and group them.
        /// Then add a title row, and for each category 1, 2 and 3 add a header row, a totals row
        /// and the per-concept rows. Finally open the document, add the table, close it and launch
        /// the file. Only loading and currency adjustment run off the UI thread; the table is built
        /// on the caller's thread. OrientationDocument picks landscape or portrait Letter, with
        /// landscape as the default.
        /// </summary>
        private async System.Threading.Tasks.Task GeneratePDF(string path, DateTime DateOf_DataReport, OrientationGraph OrientationDocument = OrientationGraph.Horizontal)
        {
            // Set before anything else so CanExeReport disables the command at once;
            // InvalidateRequerySuggested asks WPF to query it again.
            ExecutingExportPDF = true;
            CommandManager.InvalidateRequerySuggested();
            Application.Current.Dispatcher.Invoke(delegate
            {
                IsIndeterminate = true;
                VisibilityProgress = Visibility.Visible;
                DescriptionLabelProgress = "Obteniendo datos del repositorio de base de datos";
            });

            // Comma-separated IDs of the selected concepts; for example, selected IDs 3, 7 and 12
            // give "3,7,12". GetSellsDay receives this string together with Date.
            string IDConceptsDocument = string.Join(",",
                ConceptContentViewModel.SelectList.Select(x => x.Id));

            List<SalesDay> ListOf_SalesDay_RDB = new();
            // Runs the query on a pool thread. CancelTokenGlobal.Token is only observed before the
            // delegate starts, not during the repository call.
            await Task.Run(async () =>
            {
                ListOf_SalesDay_RDB = await DocumentRepository.GetSellsDay(IDConceptsDocument, Date);
            }, CancelTokenGlobal.Token);

            // Every row goes through AjustInCurrencyIfRequire before grouping, so the Net values
            // summed below are the values left after that call. Parallel.ForEach runs the calls
            // with options from UtilitiesForParallelism, so they must not depend on each other's
            // order.
            await Task.Run(delegate ()
            {
                Parallel.ForEach(ListOf_SalesDay_RDB,
                    UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor(),
                    delegate (SalesDay x) { x.AjustInCurrencyIfRequire(); });
            });

            Application.Current.Dispatcher.Invoke(delegate
            {
                DescriptionLabelProgress = "Procesando para agrupar elementos por concepto";
            });

            // Groups rows first by (category, concept) and then, inside each group, by
            // PaymentMethod with Net summed. For example, rows (1, concept 5, "01", 100), (1, 5,
            // "01", 50) and (1, 5, "04", 30) become one income entry for concept 5 with totals
            // "01" = 150 and "04" = 30. The query is deferred, so each later Where or Count walks
            // and regroups the rows again.
            var GroupsIngresos_Credito_Devoluciones = ListOf_SalesDay_RDB
                .GroupBy(
                ItemSalesDay => (ItemSalesDay.CategoryDeductedInDocSalesDay,
                                 ItemSalesDay.IdConceptDocument)
                ).Select( //Concepto
                GroupOf_Category_Concept => new
                {
                    IdConceptDocument = GroupOf_Category_Concept.First().IdConceptDocument,
                    NameConcept = GroupOf_Category_Concept.First().NameConcept,
                    CategoryDeductedInDocSalesDay = GroupOf_Category_Concept.First().CategoryDeductedInDocSalesDay,
                    ListOf_TotalsConcept = GroupOf_Category_Concept
                        .GroupBy(Item => Item.PaymentMethod).Select(GroupOf_PayMethod => new
                    {
                        PaymentMethod = GroupOf_PayMethod.First().PaymentMethod,
                        SumNeto = GroupOf_PayMethod.Sum(x => x.Net)
                    }),
                });

            // Adds the spans to get the table's column count: 2 for the concept name plus 1 each
            // for Total, the five pay codes and the others column, which gives 9.
            int TotalColumns = 0;
            int[] ColumnsSpan = { 2, 1, 1, 1, 1, 1, 1, 1 };
            foreach (var item in ColumnsSpan)
            {
                TotalColumns += item;
            }

            // WidthPercentage 100 stretches the table across the page between the margins set
            // later.
            PdfPTable Table = new(TotalColumns)
            {
                WidthPercentage = 100,
            };

            Application.Current.Dispatcher.Invoke(delegate
            {
                DescriptionLabelProgress = "Iniciando Documento...";
            });

            // Borderless title row spanning all nine columns. CompleteRow closes the row before
            // the header cells start.
            Table.AddCell(new PdfPCell(
                new Phrase("Ventas", TitlesTableReportFont))
            {
                Colspan = TotalColumns,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE,
                BorderWidth = 0,
            });
            Table.CompleteRow();

            // Header cells built once and added again at the top of each category section. Each
            // cell takes its width from ColumnsSpan at the same index, so the order is: blank over
            // the concept, Total, one cell per pay code, then Otras formas de pago, using all
            // eight slots.
            PdfPCell[] TitlesIngresos = new PdfPCell[ColumnsSpan.Length];
            int CountTitlesIngresos = 0;
            TitlesIngresos[CountTitlesIngresos] = new PdfPCell(
                new Phrase("", TitlesTableReportFont))
            {
                Colspan = ColumnsSpan[CountTitlesIngresos],
                HorizontalAlignment = Element.ALIGN_LEFT,
                VerticalAlignment = Element.ALIGN_MIDDLE,
                BorderWidth = 0,
                BorderColor = BaseColor.BLACK,
                BorderWidthBottom = 1,
            }; CountTitlesIngresos++;
            TitlesIngresos[CountTitlesIngresos] = new PdfPCell(
                new Phrase("Total", TitlesTableReportFont))
            {
                Colspan = ColumnsSpan[CountTitlesIngresos],
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE,
                BorderWidth = 0,
                BorderColor = BaseColor.BLACK,
                BorderWidthBottom = 1,
            }; CountTitlesIngresos++;
            foreach (var key_value in DictionaryOf_PayWays)
            {
                TitlesIngresos[CountTitlesIngresos] = new PdfPCell(
                   new Phrase(key_value.Value ?? "", TitlesTableReportFont))
                {
                    Colspan = ColumnsSpan[CountTitlesIngresos],
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    VerticalAlignment = Element.ALIGN_MIDDLE,
                    BorderWidth = 0,
                    BorderColor = BaseColor.BLACK,
                    BorderWidthBottom = 1,
                }; CountTitlesIngresos++;
            }
            // Last slot, index 7. The counter is not advanced afterwards because the array is
            // full.
            TitlesIngresos[CountTitlesIngresos] = new PdfPCell(
                   new Phrase("Otras formas de pago", TitlesTableReportFont))
            {
                Colspan = ColumnsSpan[CountTitlesIngresos],
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE,
                BorderWidth = 0,
                BorderColor = BaseColor.BLACK,
                BorderWidthBottom = 1,
            };

            //Parte Generación Filas de datos
            foreach (var item_tipo in DictionaryOf_DocumentGroups.Keys)
            {
                // Progress for the row-building phase of this category counts the concepts grouped
                // under it, which runs the deferred grouping once more.
                int countProgress = 0; 
                int maxProgress = GroupsIngresos_Credito_Devoluciones.Where(x => x.CategoryDeductedInDocSalesDay == item_tipo).Count();

                // Switches the bar from indeterminate to measured and labels the current category
                // phase.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    IsIndeterminate = false;
                    switch (item_tipo)
                    {
                        case 1:
                            DescriptionLabelProgress = "Generando filas de ingresos";
                            break;
                        case 2:
                            DescriptionLabelProgress = "Generando filas de crédito";
                            break;
                        case 3:
                            DescriptionLabelProgress = "Generando filas de devoluciones";
                            break;
                    }
                });

                // Builds every concept row of this category: a list of cells ready for the table,
                // plus the numbers needed for the section totals. ToList forces the Select, so the
                // cells and the progress updates inside it are produced here, not when the rows
                // are inserted later. Id_Group is the same for every row, so the GroupBy further
                // down yields a single group per category.
                var ListOf_Totales_Por_Forma_Pago = GroupsIngresos_Credito_Devoluciones
                    .Where(x => x.CategoryDeductedInDocSalesDay == item_tipo)
                    .Select(item => { 
                        //Concepto
                        int CountColumns = 0;
                        List<PdfPCell> ConceptText = new()
                        {
                            new PdfPCell(
                                new Phrase(item.NameConcept ?? "", ContentRowTableReportFont))
                            { 
                                // Each cell's Colspan comes from ColumnsSpan at CountColumns,
                                // which advances once per cell and keeps the row cells aligned
                                // with the header cells.
                                Colspan = ColumnsSpan[CountColumns],
                                HorizontalAlignment = Element.ALIGN_LEFT, 
                                VerticalAlignment = Element.ALIGN_MIDDLE,
                                BorderWidth = 0, 
                            }
                        };
                        CountColumns++;

                        //Suma total del concepto
                        double TotalConcept = item.ListOf_TotalsConcept?.Sum(x => x.SumNeto) ?? 0.0;
                        // TotalConcept sums every payment method of the concept, listed or not, so
                        // it equals the five pay-code cells plus the others cell. For example, 150
                        // for "01", 30 for "04" and 20 for an unlisted code give 200. It is
                        // printed in the current culture's currency format with two decimals.
                        ConceptText.Add(
                            new PdfPCell(
                                new Phrase(String.Format("{0:C2}", TotalConcept),
                                ContentRowTableReportFont))
                            { 
                                Colspan = ColumnsSpan[CountColumns],
                                HorizontalAlignment = Element.ALIGN_RIGHT, 
                                VerticalAlignment = Element.ALIGN_MIDDLE,
                                BorderWidth = 0, 
                            });
                        CountColumns++;

                        //forma de pago
                        Dictionary<string, double> ListOf_Totales_Por_Forma_Pago = new();
                        // For each listed pay code, the concept's net sum is written as a cell and
                        // also stored by code in ListOf_Totales_Por_Forma_Pago, with 0 when the
                        // concept had no sales in that method. Every row dictionary therefore
                        // holds all five keys.
                        foreach (var key_value in DictionaryOf_PayWays)
                        {
                            // The totals are already grouped by PaymentMethod, so at most one
                            // entry matches; Sum returns 0 when none does.
                            var paymentMethod = item.ListOf_TotalsConcept?
                                .Where(x => x.PaymentMethod == key_value.Key)?.Sum(x => x.SumNeto) ?? 0;
                            ConceptText.Add(
                                new PdfPCell(
                                    new Phrase(String.Format("{0:C2}", paymentMethod),
                                    ContentRowTableReportFont))
                                {
                                    Colspan = ColumnsSpan[CountColumns],
                                    HorizontalAlignment = Element.ALIGN_RIGHT,
                                    VerticalAlignment = Element.ALIGN_MIDDLE,
                                    BorderWidth = 0,
                                });
                            ListOf_Totales_Por_Forma_Pago.Add(key_value.Key, paymentMethod);
                            CountColumns++;
                        }

                        // Sums the payment methods that are not keys of DictionaryOf_PayWays.
                        // Together with the five pay-code cells it makes up TotalConcept.
                        double OtherPaymentMethodSum = item.ListOf_TotalsConcept
                            .Where(x => !DictionaryOf_PayWays.Keys.Contains(x.PaymentMethod))
                            ?.Sum(x => x.SumNeto) ?? 0.0;
                        ConceptText.Add(
                            new PdfPCell(
                                new Phrase(String.Format("{0:C2}", OtherPaymentMethodSum),
                                ContentRowTableReportFont))
                            {
                                Colspan = ColumnsSpan[CountColumns],
                                HorizontalAlignment = Element.ALIGN_RIGHT,
                                VerticalAlignment = Element.ALIGN_MIDDLE,
                                BorderWidth = 0,
                            });
                        // The counter lives in the enclosing loop and the lambda is run by ToList,
                        // so each concept moves the bar one step out of maxProgress.
                        countProgress++;
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            CalculateAndSetValueProgress(countProgress, maxProgress);
                        });
                        // The anonymous type carries both the prebuilt cells (Row) and the raw
                        // numbers, so the totals row can be computed without reading text back
                        // from cells.
                        return new
                        {
                            Id_Group = 1,
                            Row = ConceptText,
                            ValueOf_Total = TotalConcept,
                            ValuesOf_PayForms = ListOf_Totales_Por_Forma_Pago,
                            ValueOf_Others = OtherPaymentMethodSum,
                        };
                    }).ToList();

                Application.Current.Dispatcher.Invoke(delegate
                {
                    switch (item_tipo)
                    {
                        case 1:
                            DescriptionLabelProgress = "Insertando filas de ingresos";
                            break;
                        case 2:
                            DescriptionLabelProgress = "Insertando filas de crédito";
                            break;
                        case 3:
                            DescriptionLabelProgress = "Insertando filas de devoluciones";
                            break;
                    }
                });

                //Recorre por conceptos y suma los totales
                countProgress = 0;
                // The same counters are reused for the insertion phase, now measured against the
                // number of built rows, and the bar is reset to zero before insertion.
                maxProgress = ListOf_Totales_Por_Forma_Pago.Count();
                Application.Current.Dispatcher.Invoke(delegate
                {
                    CalculateAndSetValueProgress(countProgress, maxProgress);
                });

                // Sums the section. The totals add up ValueOf_Total, and the per-code dictionaries
                // are flattened and summed by key; for example, rows with "01" = 150 and "01" = 40
                // give "01" = 190 in ValuesOf_PayFormsSum. With no concepts in the category the
                // list is empty, so the ForEach below writes neither the header nor the totals row
                // for that section.
                var TotalesGrupo = ListOf_Totales_Por_Forma_Pago
                    .GroupBy( item => item.Id_Group)
                    .Select(itemGroup => new
                {
                    ValueOf_TotalSum = itemGroup.Sum(x => x.ValueOf_Total),
                    ValuesOf_PayFormsSum = itemGroup.SelectMany(item_sub => item_sub.ValuesOf_PayForms)
                        .GroupBy(Key_Value => Key_Value.Key)
                        .ToDictionary(item_Key_Value => item_Key_Value.Key,
                        item_Key_Value => item_Key_Value.Sum(x => x.Value)),
                    ValuesOf_OtherSum = itemGroup.Sum(x => x.ValueOf_Others),
                }).ToList();
                // For the single group, writes the header row and then the bold totals row, so
                // each section shows its totals above its concept rows. The same header PdfPCell
                // objects are added for every section.
                TotalesGrupo.ForEach(x =>
                {
                    //Parte de inserción de títulos para tabla
                    foreach (var item in TitlesIngresos)
                    {
                        Table.AddCell(item);
                    }
                    Table.CompleteRow();

                    //Número de columna para suma de totales
                    int CountColumnTablaPrincipal = 0;

                    //Cambiar texto de título en table
                    string TitleInTableReport = "";
                    // The label cell of the totals row names the section from the category key;
                    // any other key leaves it blank.
                    switch (item_tipo)
                    {
                        case 1:
                            TitleInTableReport = "INGRESOS";
                            break;
                        case 2:
                            TitleInTableReport = "CRÉDITO";
                            break;
                        case 3:
                            TitleInTableReport = "DEVOLUCIONES";
                            break;
                    }

                    Table.AddCell(new PdfPCell(
                        new Phrase(TitleInTableReport ?? "", TitlesTableReportFont))
                    {
                        Colspan = ColumnsSpan[CountColumnTablaPrincipal],
                        HorizontalAlignment = Element.ALIGN_LEFT,
                        VerticalAlignment = Element.ALIGN_MIDDLE,
                        BorderWidth = 0,
                        BorderWidthTop = 1,
                        BorderColorTop = BaseColor.BLACK,
                    });
                    CountColumnTablaPrincipal++;

                    // Section total in the bold font, with a top border marking where the
                    // section's figures begin.
                    Table.AddCell(new PdfPCell(
                        new Phrase(String.Format("{0:C2}", x.ValueOf_TotalSum), TitlesTableReportFont))
                    {
                        Colspan = ColumnsSpan[CountColumnTablaPrincipal],
                        HorizontalAlignment = Element.ALIGN_RIGHT,
                        VerticalAlignment = Element.ALIGN_MIDDLE,
                        BorderWidth = 0,
                        BorderWidthTop = 1,
                        BorderColorTop = BaseColor.BLACK,
                    });
                    CountColumnTablaPrincipal++;

                    // One totals cell per listed pay code, in header order, looked up in the
                    // summed dictionary, with 0 when the key is absent.
                    foreach (var key_value in DictionaryOf_PayWays)
                    {
                        double Get_ValueOf_PayForms_SumOrDefault = x.ValuesOf_PayFormsSum?
                            .Where(y => y.Key == key_value.Key)?.Sum(y => y.Value) ?? 0.0;
                        Table.AddCell(new PdfPCell(
                        new Phrase(String.Format("{0:C2}", Get_ValueOf_PayForms_SumOrDefault), TitlesTableReportFont))
                        {
                            Colspan = ColumnsSpan[CountColumnTablaPrincipal],
                            HorizontalAlignment = Element.ALIGN_RIGHT,
                            VerticalAlignment = Element.ALIGN_MIDDLE,
                            BorderWidth = 0,
                            BorderWidthTop = 1,
                            BorderColorTop = BaseColor.BLACK,
                        });
                        CountColumnTablaPrincipal++;
                    }

                    double Get_ValueOf_Others_SumOrDefault = x.ValuesOf_PayFormsSum
                            .Where(y => !DictionaryOf_PayWays.Keys.Contains(y.Key))?.Sum(y => y.Value) ?? 0.0;

                    Table.AddCell(new PdfPCell(
                        new Phrase(String.Format("{0:C2}", Get_ValueOf_Others_SumOrDefault), TitlesTableReportFont))
                    {
                        Colspan = ColumnsSpan[CountColumnTablaPrincipal],
                        HorizontalAlignment = Element.ALIGN_RIGHT,
                        VerticalAlignment = Element.ALIGN_MIDDLE,
                        BorderWidth = 0,
                        BorderWidthTop = 1,
                        BorderColorTop = BaseColor.BLACK,
                    });
                    // Ends the totals row before the concept rows are appended.
                    Table.CompleteRow();
                });

                // Appends the prebuilt rows in grouping order, with one CompleteRow per concept,
                // and moves the bar one step for each.
                foreach (var item in ListOf_Totales_Por_Forma_Pago)
                {
                    foreach (var item_datagrid in item.Row)
                    {
                        Table.AddCell(item_datagrid);
                    }
                    Table.CompleteRow();

                    countProgress++;
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        CalculateAndSetValueProgress(countProgress, maxProgress);
                    });
                }
            }

            // Back to an indeterminate bar while the file is written, since that step has no
            // countable units.
            Application.Current.Dispatcher.Invoke(delegate
            {
                IsIndeterminate = true;
                DescriptionLabelProgress = "Finalizando Documento...";
            });

            float marginLeft = ConvertCmToPoints(1f); // 1 cm a la izquierda del documento
            float marginRigth = ConvertCmToPoints(1f); // 1 cm a la derecha del documento
            float marginTop = ConvertCmToPoints(2f); // 2 cm de margen superior del documento
            float marginButton = ConvertCmToPoints(2f); // 2 cm de margen inferior del documento
            // Horizontal, and any value not listed, give Letter rotated to landscape; Vertical
            // keeps Letter in portrait.
            Document document = OrientationDocument switch
            {
                // tamaño de página, margenDerecha, margenIzquierda, margenSuperior, margenInferior
                OrientationGraph.Horizontal => new Document(PageSize.LETTER.Rotate(), marginLeft, marginRigth, marginTop, marginButton),
                OrientationGraph.Vertical => new Document(PageSize.LETTER, marginLeft, marginRigth, marginTop, marginButton),
                _ => new Document(PageSize.LETTER.Rotate(), marginLeft, marginRigth, marginTop, marginButton),
            };

            // FileMode.Create creates the file, or truncates one that exists. The stream is handed
            // to the writer, and closing the document closes it under iTextSharp's default writer
            // settings; that has to happen before the file is launched below.
            System.IO.FileStream file = new(path, System.IO.FileMode.Create);
            PdfWriter writer = PdfWriter.GetInstance(document, file);
            // The page event helper is given DateOf_DataReport. It is registered before Open so
            // that it applies from the first page.
            writer.PageEvent = new DaySales_PdfPageEventHelperWithHeader
            {
                Date = DateOf_DataReport,
            };
            // iTextSharp requires Open before Add; Close writes out the table's pages and ends the
            // file.
            document.Open();
            document.Add(Table);
            document.Close();
            // Opens the finished PDF with the program the system associates with the file type.
            Process.Start(file.Name);

            // Hides and resets the progress indicator. The running flag is then cleared and WPF
            // requeried so the command becomes available again.
            Application.Current.Dispatcher.Invoke(delegate
            {
                VisibilityProgress = Visibility.Collapsed;
                IsIndeterminate = false;
                DescriptionLabelProgress = "";
            });
            ExecutingExportPDF = false;
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Writes the report into a new Excel workbook through Office Interop and saves it to path.
        /// After loading and adjusting the rows as the PDF path does, it starts Excel on a pool
        /// thread and adds the sheet header. It then lays out three blocks one under another:
        /// income with all pay-code columns, then credit and returns with only the total column.
        /// The rows of each block are built first, because their count fixes where the next block
        /// starts. The finally block autofits, saves, closes and releases Excel and opens the file,
        /// also after a cancellation, which is swallowed.
        /// </summary>
        private async System.Threading.Tasks.Task GenerateExcel(string path, DateTime DateOf_DataReport)
        {
            // Set first, as in the PDF path, so the command stays disabled for the whole
            // automation session.
            ExecutingExportExcel = true;
            CommandManager.InvalidateRequerySuggested();

            Application.Current.Dispatcher.Invoke(delegate
            {
                IsIndeterminate = true;
                VisibilityProgress = Visibility.Visible;
                DescriptionLabelProgress = "Obteniendo datos del repositorio de base de datos";
            });

            //Mientras se obtienen datos de RDB
            List<Task> ListOfTasks = new();

            string IDConceptsDocument = string.Join(",", 
                ConceptContentViewModel.SelectList.Select(x => x.Id));

            List<SalesDay> ListOf_SalesDay_RDB = new();
            await Task.Run(async () =>
            {
                ListOf_SalesDay_RDB = await DocumentRepository.GetSellsDay(IDConceptsDocument, Date);
            }, CancelTokenGlobal.Token);

            await Task.Run(delegate ()
            {
                Parallel.ForEach(ListOf_SalesDay_RDB, 
                    UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor(), 
                    delegate (SalesDay x) { x.AjustInCurrencyIfRequire(); });
            });

            Application.Current.Dispatcher.Invoke(delegate
            {
                DescriptionLabelProgress = "Iniciando instancia de Microsoft Office Excel";
            });

            // Declared outside the Task.Run so that the finally block can save, close and release
            // the same COM objects; they are null until Excel has started.
            Microsoft.Office.Interop.Excel.Application? application = null;
            Workbook? workbook = null;
            Worksheet? worksheet = null;
            //Iniciar Excel
            await Task.Run(delegate ()
            {
                // Starting Excel and adding a blank workbook run on a pool thread, so the window
                // stays responsive meanwhile.
                application = new Microsoft.Office.Interop.Excel.Application();
                workbook = application.Workbooks.Add(Type.Missing);
                // Excel collections are 1-based, so index 1 is the first sheet of the new
                // workbook.
                worksheet = workbook.Worksheets[1];
            });
            // Only TaskCanceledException is caught, and it is ignored; the finally block then
            // still saves whatever was written. Every step below rethrows cancellations with a
            // label naming the step.
            try
            {
                //Comenzar a construir hoja de excel
                await Task.Run(async delegate ()
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DescriptionLabelProgress = "Agrupando elementos por concepto";
                    });

                    // Same two-level grouping as in GeneratePDF: by (category, concept), then by
                    // PaymentMethod with Net summed. It is deferred, so each Where below runs the
                    // grouping again.
                    var GroupsIngresos_Credito_Devoluciones = ListOf_SalesDay_RDB
                    .GroupBy(
                    ItemSalesDay => (ItemSalesDay.CategoryDeductedInDocSalesDay,
                                     ItemSalesDay.IdConceptDocument)
                    ).Select( //Concepto
                    GroupOf_Category_Concept => new
                    {
                        IdConceptDocument = GroupOf_Category_Concept.First().IdConceptDocument,
                        NameConcept = GroupOf_Category_Concept.First().NameConcept,
                        CategoryDeductedInDocSalesDay = GroupOf_Category_Concept.First().CategoryDeductedInDocSalesDay,
                        ListOf_TotalsConcept = GroupOf_Category_Concept
                            .GroupBy(Item => Item.PaymentMethod).Select(GroupOf_PayMethod => new
                            {
                                PaymentMethod = GroupOf_PayMethod.First().PaymentMethod,
                                SumNeto = GroupOf_PayMethod.Sum(x => x.Net)
                            }),
                    });

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DescriptionLabelProgress = "Insertando encabezados de documento";
                    });

                    // Sheet header from the ExportKit helper, spanning columns 1 to 10, with the
                    // export title, the generation time and a label built from DateOf_DataReport
                    // in dd/MM/yyyy form. The tables below start at row 7.
                    ExportKitAddInMicrosoftOfficeInteropExcel.Headers.HeaderExportWorksheetBy(new ParamsHeaderExportWorksheet()
                    {
                        Workbook = workbook,
                        Worksheet = worksheet,
                        FirstColumn = 1,
                        LastColumn = 10,
                        SystemName = Domain.RuntimeEnvironment.SystemName,
                        SystemVersion = Domain.RuntimeEnvironment.Version,
                        DTGeneration = DateTime.Now,
                        Company = Tablero_Comercial.Properties.Settings.Default.CompanyName,
                        ExportTitle = "Reporte de ventas del día",
                        DescriptionLabel1 = $"Del {DateOf_DataReport:dd/MM/yyyy}",
                        DescriptionLabel2 = ""
                    });

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DescriptionLabelProgress = "Títulos de tabla para Ingresos";
                    });
                    // Layout of the income block: titles on row 7, the INGRESOS label and subtotal
                    // formulas on row 8, and one row per concept from row 9. RowIngresos is the
                    // next free row and advances once per concept, so after n concepts it is 9 +
                    // n.
                    int RowInitialIngresos = 8;
                    int RowIngresos = RowInitialIngresos + 1;
                    // One row of seven titles for columns B to H: Total, the five pay-code labels
                    // in dictionary order, then Otras formas de pago. countKeyValue ends at 6 for
                    // that last slot.
                    object[,] MatrixTitles = new object[1, 7];
                    MatrixTitles[0, 0] = "Total";
                    int countKeyValue = 1;
                    foreach (var key_value in DictionaryOf_PayWays)
                    {
                        MatrixTitles[0, countKeyValue] = key_value.Value;
                        countKeyValue++;
                    }
                    MatrixTitles[0, countKeyValue] = "Otras formas de pago";

                    try
                    {
                        await Task.Run(delegate ()
                        {
                            // Writes the titles one row above the block start. Assigning the 1×7
                            // array to B7:H7 fills all seven cells in one COM call.
                            Range range_principal = worksheet.Range[$"B{RowInitialIngresos - 1}:H{RowInitialIngresos - 1}"];
                            if (range_principal != null)
                            {
                                range_principal.Value = MatrixTitles;
                                range_principal.Font.Bold = true;
                                range_principal.Borders.LineStyle = XlLineStyle.xlContinuous;
                            }
                        }, CancelTokenGlobal.Token);
                    }
                    catch (TaskCanceledException err)
                    {
                        // Rethrown with the step name appended and the original kept as the inner
                        // exception; the outer catch on TaskCanceledException then ends the build.
                        throw new TaskCanceledException($"{err.Message}\n Momento: --Títulos de tabla para Ingresos--", err);
                    }

                    ///Datos
                    //Ingresos
                    int countProgress = 0;
                    // Progress is measured against the number of income concepts.
                    int maxProgress = GroupsIngresos_Credito_Devoluciones.Where(x => x.CategoryDeductedInDocSalesDay == 1).Count();

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        IsIndeterminate = false;
                        DescriptionLabelProgress = "Generando filas de ingresos";
                    });
                    // Each income row has eight values for columns A to H: the concept name, its
                    // total over all methods, the five pay-code sums, and the sum of unlisted
                    // methods. The Select also advances RowIngresos and the progress counter, and
                    // ToList runs it here, so the row count is known before the formulas are
                    // written.
                    List<List<object>> ArraysRowToMatrix = GroupsIngresos_Credito_Devoluciones
                        .Where(x => x.CategoryDeductedInDocSalesDay == 1)
                         .Select(item => { List<object> ConceptRow = new List<object>()
                        {
                            item.NameConcept,
                            item.ListOf_TotalsConcept?.Sum(x => x.SumNeto) ?? 0,
                        };
                        foreach (var key_value in DictionaryOf_PayWays)
                        {
                            double idWay = item.ListOf_TotalsConcept?
                                .Where(x => x.PaymentMethod == key_value.Key)?.Sum(x => x.SumNeto) ?? 0;
                            ConceptRow.Add(idWay);
                        }

                        double otherPaymentMethod = item.ListOf_TotalsConcept.Where(x => !DictionaryOf_PayWays.Keys.Contains(x.PaymentMethod))?
                            .Sum(x => x.SumNeto) ?? 0;
                        ConceptRow.Add(otherPaymentMethod);
                        // Side effect inside the Select; it holds because ToList enumerates the
                        // query exactly once.
                        RowIngresos++;
                        countProgress++;
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            CalculateAndSetValueProgress(countProgress, maxProgress);
                        });
                        return ConceptRow;
                    }).ToList();

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        IsIndeterminate = true;
                        DescriptionLabelProgress = "Procedimientos para tabla de ingresos";
                    });
                    try
                    {
                        await Task.Run(delegate ()
                        {
                            Range concept_range = worksheet.Range[$"A{RowInitialIngresos}"];
                            if (concept_range != null)
                            {
                                concept_range.Value = "INGRESOS";
                                concept_range.Font.Bold = true;
                            }

                            // Last detail row for the subtotal. With 3 concepts RowIngresos is 12,
                            // so RowEnd2 is 11 and the formula covers B$9:B$11. With none,
                            // RowIngresos - 1 is 8, the block start, and RowEnd2 becomes 9, so the
                            // formula covers the single empty row 9 instead of reaching back to
                            // its own row 8.
                            int RowEnd2 = RowIngresos - 1 == RowInitialIngresos ? RowIngresos : (RowIngresos - 1);
                            Range range_sum = worksheet.Range[$"B{RowInitialIngresos}:H{RowInitialIngresos}"];
                            if (range_sum != null)
                            {
                                // The same formula is placed in B8:H8. Excel shifts the relative
                                // column for each cell, so C8 sums C$9:C$11 and so on, while the $
                                // keeps the rows fixed. SUBTOTAL with 9 sums the range.
                                range_sum.Value = $"=SUBTOTAL(9,B${RowInitialIngresos + 1}:B${RowEnd2})";
                                range_sum.Font.Bold = true;
                            }

                            // Borders and currency format for the subtotal row and every detail
                            // row, with negatives shown in red parentheses. Column A gets borders
                            // only, without the number format.
                            Range range_modify = worksheet.Range[$"B{RowInitialIngresos}:H{RowIngresos - 1}"];
                            if (range_modify != null)
                            {
                                range_modify.Borders.LineStyle = XlLineStyle.xlContinuous;
                                range_modify.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                            }
                            Range range_borders = worksheet.Range[$"A{RowInitialIngresos}:A{RowIngresos - 1}"];
                            if (range_borders != null)
                            {
                                range_borders.Borders.LineStyle = XlLineStyle.xlContinuous;
                            }
                        }, CancelTokenGlobal.Token);
                    }
                    catch (TaskCanceledException err)
                    {
                        throw new TaskCanceledException($"{err.Message}\n Momento: --Procedimientos para tabla de ingresos--", err);
                    }

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DescriptionLabelProgress = "Insertando datos de ingresos";
                    });
                    // Writes the built rows starting at column A, row 9, the first detail row.
                    // InsertData clears ArraysRowToMatrix as part of its work.
                    await InsertData(ArraysRowToMatrix, worksheet, 1, RowInitialIngresos + 1);
                    ///Fin Datos Ingresos

                    ///Credito
                    //Encabezados
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DescriptionLabelProgress = "Títulos de tabla para crédito";
                    });
                    // The credit block starts two rows after the first free income row: that row
                    // stays empty as a gap and the next one takes the titles. With 3 income
                    // concepts, rows 9 to 11 hold them, row 12 is empty, titles go to 13, CRÉDITO
                    // to 14, and its concepts start at 15.
                    int RowInitialCredito = RowIngresos + 2;
                    try
                    {
                        await Task.Run(delegate ()
                        {
                            // Reuses the income titles, so the credit block shows the same seven
                            // headings.
                            Range range_principal = worksheet.Range[$"B{RowInitialCredito - 1}:H{RowInitialCredito - 1}"];
                            if (range_principal != null)
                            {
                                range_principal.Value = MatrixTitles;
                                range_principal.Font.Bold = true;
                                range_principal.Borders.LineStyle = XlLineStyle.xlContinuous;
                            }
                        }, CancelTokenGlobal.Token);
                    }
                    catch (TaskCanceledException err)
                    {
                        throw new TaskCanceledException($"{err.Message}\n Momento: --Títulos de tabla para crédito--", err);
                    }

                    // Next free row of the credit block, advanced once per concept like
                    // RowIngresos.
                    int RowCredito = RowInitialCredito + 1;
                    //Datos
                    countProgress = 0;
                    maxProgress = GroupsIngresos_Credito_Devoluciones.Where(x => x.CategoryDeductedInDocSalesDay == 2).Count();
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        IsIndeterminate = false;
                        DescriptionLabelProgress = "Generando filas de crédito";
                    });
                    // Credit rows carry only the concept name and its total, so InsertData fills
                    // columns A and B for them.
                    var ArraysRowToMatrix2 = GroupsIngresos_Credito_Devoluciones
                       .Where(x => x.CategoryDeductedInDocSalesDay == 2)
                        .Select(item => { List<object> ConceptRow = new List<object>()
                        {
                            item.NameConcept, 
                            item.ListOf_TotalsConcept?.Sum(x => x.SumNeto) ?? 0
                        };
                            RowCredito++;
                            countProgress++;
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                CalculateAndSetValueProgress(countProgress, maxProgress);
                            });
                            return ConceptRow; 
                        }).ToList();
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        IsIndeterminate = true;
                        DescriptionLabelProgress = "Procedimientos para tabla de crédito";
                    });
                    try
                    {
                        await Task.Run(delegate ()
                        {
                            //Concepto
                            Range concept_range = worksheet.Range[$"A{RowInitialCredito}"];
                            if (concept_range != null)
                            {
                                concept_range.Value = "CRÉDITO";
                                concept_range.Font.Bold = true;
                            }
                            //Sumatorias
                            int RowEnd2 = RowCredito - 1 == RowInitialCredito ? RowCredito : (RowCredito - 1);
                            // RowEnd2 follows the income rule: with no credit concepts it points
                            // at the first detail row instead of the label row, so the formula
                            // never covers its own cell. The formula is copied across B to H, with
                            // the column shifting for each cell.
                            Range range_sum = worksheet.Range[$"B{RowInitialCredito}:H{RowInitialCredito}"];
                            if (range_sum != null)
                            {
                                range_sum.Value = $"=SUBTOTAL(9,B${RowInitialCredito + 1}:B${RowEnd2})";
                                range_sum.Font.Bold = true;
                            }
                            Range range_modify = worksheet.Range[$"B{RowInitialCredito}:H{RowCredito - 1}"];
                            if (range_modify != null)
                            {
                                range_modify.Borders.LineStyle = XlLineStyle.xlContinuous;
                                range_modify.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                            }
                            Range range_borders = worksheet.Range[$"A{RowInitialCredito}:A{RowCredito - 1}"];
                            if (range_borders != null)
                            {
                                range_borders.Borders.LineStyle = XlLineStyle.xlContinuous;
                            }
                        }, CancelTokenGlobal.Token);
                    }
                    catch (TaskCanceledException err)
                    {
                        throw new TaskCanceledException($"{err.Message}\n Momento: --Procedimientos para tabla de crédito--", err);
                    }
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DescriptionLabelProgress = "Insertando datos de crédito";
                    });
                    // Credit data starts on the row after the CRÉDITO label.
                    await InsertData(ArraysRowToMatrix2, worksheet, 1, RowInitialCredito + 1);

                    ///FinSegunda Tabla
                    ///Devoluciones
                    //Encabezados
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DescriptionLabelProgress = "Títulos de tabla para devoluciones";
                    });
                    // Same two-row spacing after the credit block: one empty row, then the title
                    // row.
                    int RowInitialDevolucion = RowCredito + 2;
                    try
                    {
                        await Task.Run(delegate ()
                        {
                            // The returns block gets a single Total heading in column B, matching
                            // rows that hold only a name and a total.
                            Range range_principal = worksheet.Range[$"B{RowInitialDevolucion - 1}"];
                            if (range_principal != null)
                            {
                                range_principal.Value = "Total";
                                range_principal.Font.Bold = true;
                                range_principal.Borders.LineStyle = XlLineStyle.xlContinuous;
                            }
                        }, CancelTokenGlobal.Token);
                    }
                    catch (TaskCanceledException err)
                    {
                        throw new TaskCanceledException($"{err.Message}\n Momento: --Títulos de tabla para devoluciones--", err);
                    }

                    int RowDevolucion = RowInitialDevolucion + 1;
                    //Datos
                    countProgress = 0;
                    maxProgress = GroupsIngresos_Credito_Devoluciones.Where(x => x.CategoryDeductedInDocSalesDay == 3).Count();
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        IsIndeterminate = false;
                        DescriptionLabelProgress = "Generando filas de devoluciones";
                    });
                    // Like credit, each returns row has just the concept name and its total over
                    // all methods.
                    var ArraysRowToMatrix3 = GroupsIngresos_Credito_Devoluciones
                       .Where(x => x.CategoryDeductedInDocSalesDay == 3)
                        .Select(item => { List<object> ConceptRow = new List<object>()
                        {
                            item.NameConcept,
                            item.ListOf_TotalsConcept?.Sum(x => x.SumNeto) ?? 0
                        };
                            RowDevolucion++;
                            countProgress++;
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                CalculateAndSetValueProgress(countProgress, maxProgress);
                            });
                            return ConceptRow; 
                        }).ToList();
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        IsIndeterminate = true;
                        DescriptionLabelProgress = "Procedimientos para tabla de devoluciones";
                    });
                    try
                    {
                        await Task.Run(delegate ()
                        {
                            //Concepto
                            Range concept_range = worksheet.Range[$"A{RowInitialDevolucion}"];
                            if (concept_range != null)
                            {
                                concept_range.Value = "DEVOLUCIONES";
                                concept_range.Font.Bold = true;
                            }
                            //Sumatorias
                            int RowEnd2 = RowDevolucion - 1 == RowInitialDevolucion ? RowDevolucion : (RowDevolucion - 1);
                            // For returns the subtotal goes only into B, with the same RowEnd2
                            // rule for an empty block.
                            Range range_sum = worksheet.Range[$"B{RowInitialDevolucion}"];
                            if (range_sum != null)
                            {
                                range_sum.Value = $"=SUBTOTAL(9,B${RowInitialDevolucion + 1}:B${RowEnd2})";
                                range_sum.Font.Bold = true;
                            }
                            // Formatting stops at column B here, since returns rows have no
                            // pay-code columns.
                            Range range_modify = worksheet.Range[$"B{RowInitialDevolucion}:B{RowDevolucion - 1}"];
                            if (range_modify != null)
                            {
                                range_modify.Borders.LineStyle = XlLineStyle.xlContinuous;
                                range_modify.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                            }

                            Range range_borders = worksheet.Range[$"A{RowInitialDevolucion}:A{RowDevolucion - 1}"];
                            if (range_borders != null)
                            {
                                range_borders.Borders.LineStyle = XlLineStyle.xlContinuous;
                            }
                        }, CancelTokenGlobal.Token);
                    }
                    catch (TaskCanceledException err)
                    {
                        throw new TaskCanceledException($"{err.Message}\n Momento: --Procedimientos para tabla de devoluciones--", err);
                    }

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DescriptionLabelProgress = "Insertando datos de devoluciones";
                    });
                    // Returns data begins on the row right after the DEVOLUCIONES label.
                    await InsertData(ArraysRowToMatrix3, worksheet, 1, RowInitialDevolucion + 1);
                    ///FinDevoluciones
                }, CancelTokenGlobal.Token);
            }
            catch (TaskCanceledException) { }
            finally
            {
                // Runs whether the build finished or was cancelled; the workbook is completed,
                // saved and released in either case.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    DescriptionLabelProgress = "Procedimientos generales, finalizando excel...";
                });
                // AutoFit sizes the columns to the written text before IncrementColumnWidth adds
                // its extra width.
                worksheet.Columns.AutoFit();

                /// Incremento de columna por espacio separación.
                Tablero_Comercial.Domain.Utilities.UtilitiesForExcel.IncrementColumnWidth(ref worksheet, 8, 2, 1);
                // The sheet is activated first because DisplayGridlines belongs to the active
                // window, not to the sheet.
                worksheet.Activate();
                worksheet.Application.ActiveWindow.DisplayGridlines = false;
                // Saves in the default workbook format under path. Dialog already removed any
                // previous file, so there is nothing to replace.
                workbook.SaveAs(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // Closes the workbook after SaveAs; Quit then ends the Excel instance started for
                // this export.
                workbook.Close(true, Type.Missing, Type.Missing);
                application.Quit();
                // COM references are released from the innermost object outwards: sheet, then
                // workbook, then application. Each variable is cleared so that no later code can
                // reach a released object.
                Marshal.ReleaseComObject(worksheet);
                worksheet = null;
                Marshal.ReleaseComObject(workbook);
                workbook = null;
                Marshal.ReleaseComObject(application);
                application = null;
                Application.Current.Dispatcher.Invoke(delegate
                {
                    DescriptionLabelProgress = "Solicitando al sistema la apertura de excel...";
                    IsIndeterminate = true;
                });

                // Opens the saved workbook with the application the system associates with .xlsx
                // files.
                Process.Start(path);

                Application.Current.Dispatcher.Invoke(delegate
                {
                    VisibilityProgress = Visibility.Collapsed;
                    IsIndeterminate = false;
                    DescriptionLabelProgress = "";
                });
            }

            // Cleared after the finally block; the requery lets CanExeReport enable the command
            // again.
            ExecutingExportExcel = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Writes a list of rows to the sheet in one Range assignment. The rows are copied into a
        /// rectangular object[,] sized row count by longest row; shorter rows leave nulls, which
        /// become empty cells. For 3 rows of 8 values at ColumnLeft 1 and RowInitial 9, the target
        /// is A9:H11. A null or empty list writes nothing. The caller's list is cleared too,
        /// because the parameter refers to the same list object.
        /// </summary>
        private async Task InsertData(List<List<object>> ListOfArraysRows, Worksheet Worksheet, int ColumnLeft, int RowInitial, string DescriptionProgress = "")
        {
            if (ListOfArraysRows != null && ListOfArraysRows.Any())
            {
                Stopwatch stopwatch = new();
                Application.Current.Dispatcher.Invoke(delegate { if (!string.IsNullOrEmpty(DescriptionProgress)) DescriptionLabelProgress = DescriptionProgress; });
                try
                {
                    // The matrix build and the COM write run on a pool thread. A token already
                    // cancelled before the start skips the whole step and lands in the catch
                    // below.
                    await Task.Run(delegate ()
                    {
                        stopwatch.Start();
                        int indice_worksheet = 1;
                        // The matrix width is the longest row, so income rows give 8 columns and
                        // credit or returns rows give 2.
                        int MaximaInicialColumnas = ListOfArraysRows.OrderByDescending(x => x.Count).First().Count;
                        object[,] matrix = new object[ListOfArraysRows.Count, MaximaInicialColumnas];
                        for (int i = 0; i < matrix.GetLength(0); i++)
                        {
                            // Copies each row left-aligned; cells past a row's own count stay
                            // null.
                            for (int j = 0; j < ListOfArraysRows[i].Count && j < MaximaInicialColumnas; j++)
                            {
                                matrix[i, j] = ListOfArraysRows[i][j];
                            }
                        }
                        ListOfArraysRows.Clear();
                        ListOfArraysRows = null;

                        // The range address is built from GetExcelColumnName of the first and the
                        // last column index; for income rows at ColumnLeft 1 these indices are 1
                        // and 8.
                        string excel_letter_left = GetExcelColumnName(ColumnLeft);
                        string excel_letter_right = GetExcelColumnName(ColumnLeft + MaximaInicialColumnas - 1);
                        try
                        {
                            // Assigning the 2-D array to a range of the same size writes all
                            // values in one call instead of one call per cell.
                            Worksheet.Range[$"{excel_letter_left}{RowInitial}:{excel_letter_right}{RowInitial + matrix.GetLength(0) - 1}"].Value = matrix;
                        }
                        catch (COMException err)
                        {
                            // On a COM failure the user is told, and the global token is
                            // cancelled, so later steps that pass CancelTokenGlobal.Token are
                            // skipped with a cancellation.
                            MessageBox.Show($"Irregularidad en la inserción de la matriz de datos de la hoja {indice_worksheet}" +
                                "Excepción Message:" +
                                err.Message, "Inserción a Excel Fallida", MessageBoxButton.OK, MessageBoxImage.Error);
                            CancelGlobalToken();
                        }
                        finally { matrix = null; }
                        stopwatch.Stop();
                        // Time for building the matrix and writing it, printed only to the console
                        // output.
                        Console.WriteLine("Duración Transformar Matrix e Insertar:" + stopwatch.ElapsedMilliseconds.ToString("N0"));
                    }, CancelTokenGlobal.Token);
                }
                catch (TaskCanceledException)
                {
                    // A token cancelled before the write only logs here, and InsertData returns
                    // normally. The caller's next Task.Run with the same token then raises the
                    // cancellation.
                    Console.WriteLine("Se cancelo inserción de datos");
                }
            }
        }
    }
}
