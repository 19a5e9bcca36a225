/*
 * Builds a collection-forecast workbook. The export command checks the customer range and turns
 * the band width into seven day boundaries. It then queries pending documents on a worker thread
 * and hands them to CreateExcel, which groups them into eight day bands and writes each band as a
 * title, column titles, data rows and a segment total. Row arrays and row coordinates are gathered
 * per sheet in WorksheetProperties, written in one pass, then styled from the coordinate lists,
 * and a band spills onto a new sheet near one million rows. ExportCancelContext holds a
 * CancellationTokenSource that is replaced before the query and again before the workbook phase,
 * so Cancel stops only the phase that is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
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
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Entities.Domain.Filter;
using Tablero_Comercial.Properties;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentSorter;
using Tablero_Comercial.UI.Components.ActionCancelButtons;
using Tablero_Comercial.UI.Components.ProgressBarWithDescriptionLabel;
using Tablero_Comercial.UI.Components.SearchAproximation;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;
using Marshal = System.Runtime.InteropServices.Marshal;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace Tablero_Comercial.UI.Collection.CollectionStatus
{
    internal class ReportCollectionStatusViewModel : ViewModelBase
    {
        /// <summary>
        /// Each view model creates its own repositories; documentRepository serves the export
        /// query, and the other two are used only by the initial load.
        /// </summary>
        private readonly IDocumentRepository documentRepository = new DocumentRepository();
        private readonly IClassificationRepository classificationRepository = new ClassificationRepository();
        private readonly IConceptRepository conceptRepository = new ConceptRepository();
        
        /// <summary>
        /// True from the first step of an export until its finally block; CanExportCommand reads
        /// it, so the Export button stays disabled and a second export cannot start meanwhile.
        /// </summary>
        private bool _executingExport;
        private ProgressBarWithDescriptionLabelViewModel _progressBarContext = new();
        private SearchAproximationViewModel _searchAproxContext = new(new CustumerRepository(), null, TypeCustomerProvider.Custumer);
        /// <summary>
        /// The token source set here is replaced at the start of every export and again before the
        /// workbook is built, so a source canceled in one phase never cancels the next.
        /// </summary>
        private ActionCancelButtonsViewModel _exportCancelContext = new(){ CancelGlobalTokenSource = new CancellationTokenSource(), LeyendButtonAction = "Exportar", LeyendButtonCancel = "Cancelar"};
        private ContentConceptViewModel _ConceptContentViewModel;
        private ContentSorterViewModel _contentVMClassifierCustomer;

        private DateTime _cutOffDate = DateTime.Today;
        /// <summary>
        /// Band width in days, kept as text; export is enabled only when it parses to a positive
        /// int, and ExecuteExportCommand multiplies it into the seven band boundaries.
        /// </summary>
        private string _valueOfRange = "15";
        /// <summary>
        /// Set by LoadInitialResources with the classifiers 7 to 12; the export reads its
        /// ArrayOfClassifier for the filter, so it must be loaded before Export runs.
        /// </summary>
        private Classification ClassificationCustomer;
        
        public ReportCollectionStatusView WinTeam { get; internal set; }

        public ContentConceptViewModel ConceptContentViewModel
        {
            get { return _ConceptContentViewModel; }
            set
            {
                _ConceptContentViewModel = value;
                OnPropertyChanged(nameof(ConceptContentViewModel));
            }
        }
        public ProgressBarWithDescriptionLabelViewModel ProgressBarContext
        {
            get => _progressBarContext;
            set { _progressBarContext = value; 
                    OnPropertyChanged(nameof(ProgressBarContext)); }
        }
        public SearchAproximationViewModel SearchAproxContext
        {
            get => _searchAproxContext;
            set { _searchAproxContext = value; 
                OnPropertyChanged(nameof(SearchAproxContext)); }
        }
        public ActionCancelButtonsViewModel ExportCancelContext
        {
            get => _exportCancelContext;
            set { _exportCancelContext = value; 
                OnPropertyChanged(nameof(ExportCancelContext)); }
        }
        public DateTime CutOffDate
        {
            get => _cutOffDate;
            set
            {
                _cutOffDate = value;
                OnPropertyChanged(nameof(CutOffDate));
            }
        }
        public string ValueOfRange
        {
            get => _valueOfRange;
            set
            {
                _valueOfRange = value;
                OnPropertyChanged(nameof(ValueOfRange));
            }
        }
        public ContentSorterViewModel ContentVMClassifierCustomer
        {
            get => _contentVMClassifierCustomer;
            set
            {
                _contentVMClassifierCustomer = value;
                OnPropertyChanged(nameof(ContentVMClassifierCustomer));
            }
        }

        public ReportCollectionStatusViewModel()
        {
            // LoadInitialResources is async void and is not awaited, so ConceptContentViewModel
            // and ContentVMClassifierCustomer stay null until it finishes, and the export
            // dereferences both.
            ExportCancelContext.ActionCommand = new ViewModelCommand(ExecuteExportCommand, CanExportCommand);
            LoadInitialResources();
        }
        internal ReportCollectionStatusViewModel(ReportCollectionStatusView winTeam) : this() => WinTeam = winTeam;
        
        /// <summary>
        /// Enabled only when the user has access to this report, no export is running and
        /// ValueOfRange parses to an int above zero; "0", "-5" or "abc" all disable the button.
        /// </summary>
        bool CanExportCommand(object obj)
            => Authorization.A_ReportCollectionStatus?.Access == true 
                && !_executingExport
                &&int.TryParse(ValueOfRange, out var _rang)
                 && _rang > 0;


        /// <summary>
        /// Runs the whole export: validate the customer range, build the filter, choose and clear
        /// the target file, fetch data off the UI thread, build the workbook, then offer to open
        /// it. Every exit goes through finally, including the early return for an open file and
        /// user cancellation, and finally resets the flag, cursor, progress bar and Cancel button.
        /// </summary>
        private async void ExecuteExportCommand(object obj)
        {
            try
            {
                _executingExport = true;
                // Makes WPF re-query CanExportCommand now that _executingExport is true, which
                // disables the Export button right away.
                CommandManager.InvalidateRequerySuggested();
                 // A fresh source is needed because a previous export may have left the old one
                 // canceled.
                 ExportCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();
                ExportCancelContext.VisibilityCancel = Visibility.Visible;
                // Awaited before the codes are read, so SearchSelectInitial and SearchSelectFinal
                // hold the validated or replacement elements.
                await SearchAproxContext.ValidateOrReplaceWithValidElement();
                if(IsValidRangeCode(SearchAproxContext.SearchSelectInitial.Code, SearchAproxContext.SearchSelectFinal.Code, "Clientes"))
                {
                    // Seven boundaries centered on zero. With ValueOfRange "15", RankMedium * (i -
                    // 3) gives -45, -30, -15, 0, 15, 30, 45 for i = 0..6. Negative days are past
                    // due and positive ones are still to come, and CreateExcel builds both its
                    // band labels and its grouping from these values.
                    int[] Ranks = new int[7];
                    if (Int32.TryParse(ValueOfRange, out int RankMedium))
                    {
                        for (int i = 0; i < Ranks.Length; i++)
                        {
                            Ranks[i] = RankMedium * (i - 3);
                        }
                    }
                    // The document date span is MinValue to MaxValue, so only the cut-off date,
                    // customer codes, concepts and classifiers narrow the filter. The selected
                    // concept ids are joined with commas, e.g. ids 3 and 7 become "3,7".
                    var fiterExport = new FilterCollectionIndicator()
                    {
                        InitialCode = SearchAproxContext.SearchSelectInitial.Code,
                        FinalCode = SearchAproxContext.SearchSelectFinal.Code,
                        
                        InitialDate = DateTime.MinValue,
                        FinalDate = DateTime.MaxValue,
                        CutOffDate= CutOffDate,
                        
                        Rangue = Ranks,
                        IdConceptDocument= string.Join(",", ConceptContentViewModel.SelectList.Select(concept=>concept.Id)),
                        ClassificationCustomer = Classification.ConvertToListArrayFromArrayClassfier(ClassificationCustomer.ArrayOfClassifier, true),
                    };
                    // Reports default to a folder under the company route, created on first use so
                    // the dialog can open there.
                    var pathcompany = Settings.Default.CompanyRoute + @"\Reportes Tablero";
                    if (!System.IO.Directory.Exists(pathcompany))
                        System.IO.Directory.CreateDirectory(pathcompany);
                    // The suggested name embeds the cut-off date and the generation time down to
                    // seconds, so repeated exports suggest distinct names.
                    var dialogSave = new Microsoft.Win32.SaveFileDialog
                    {
                        InitialDirectory = pathcompany,
                        DefaultExt = ".xlsx",
                        Filter = "Libros de Excel (.xlsx)|*.xlsx",
                        FileName=$"Reporte_Pronostico_De_Cobranza_Corte_{fiterExport.CutOffDate:dd-MM-yyyy}_Generado_{DateTime.Now:dd-MM-yyyy-HH-mm-ss}"
                    };
                    if (dialogSave.ShowDialog() == true)
                    {
                        // An existing file is deleted before writing; when ArchivoAbierto returns
                        // true the export stops here with a message instead of failing later in
                        // SaveAs.
                        if (System.IO.File.Exists(dialogSave.FileName))
                        {
                            if (ArchivoAbierto(new System.IO.FileInfo(dialogSave.FileName)))
                            {
                                System.Windows.MessageBox.Show("No se puede generar documento Excel de exportación, el archivo se encuentra abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            else
                                System.IO.File.Delete(dialogSave.FileName);
                        }
                        List<PendingBalanceDocument> listData = null;
                        // The query runs on a pool thread with the current token, so the UI stays
                        // responsive and Cancel can reach the repository call.
                        await Task.Run(async () => {
                            listData = await documentRepository.GetDocumentsCollectionStatus(fiterExport, ExportCancelContext.CancelGlobalTokenSource.Token);
                        });
                        // After a cancel the user chooses: Yes continues with whatever rows were
                        // gathered, and No throws TaskCanceledException, which the catch below
                        // skips silently so no error box appears.
                        if (ExportCancelContext.CancelGlobalTokenSource.Token.IsCancellationRequested && MessageBoxResult.Yes != MessageBox.Show("¿Desea Generar el reporte con la información consultada hasta el momento?", "Cancelación Detectada", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                            throw new TaskCanceledException();
                        // The canceled source is replaced so the workbook phase gets a live token;
                        // an already canceled token would make CreateExcel's Task.Run end canceled
                        // without running.
                        ExportCancelContext.CancelGlobalTokenSource = new CancellationTokenSource();
                        ExportCancelContext.VisibilityCancel = Visibility.Visible;
                        // Any exception inside CreateExcel is rethrown by this await and handled
                        // by the catch below; the file is offered for opening only after a
                        // successful save.
                        if (await CreateExcel(dialogSave.FileName, listData, ExportCancelContext.CancelGlobalTokenSource, fiterExport))
                        {
                            if (MessageBoxResult.Yes == MessageBox.Show("¿Deseas abrir el archivo?", "Abrir excel", MessageBoxButton.YesNo, MessageBoxImage.Question))
                                System.Diagnostics.Process.Start(dialogSave.FileName);
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // Errors other than cancellation are shown to the user and written to the error
                // log together with the method name.
                if (ex is not TaskCanceledException)
                {
                    System.Windows.MessageBox.Show(ex.Message + "\nVuelva a Exportar Reporte", "Se ha producido una excepción", MessageBoxButton.OK, MessageBoxImage.Error);
                    Configuracion.GuardarError($"TrowIn: {GetType().Name}.ExecuteExportCommand\tErrorMessage:{ex.Message}");
                }
            }
            finally
            {
                _executingExport = false;
                System.Windows.Input.Mouse.OverrideCursor = null;
                ProgressBarContext.VisibilityProgress = Visibility.Collapsed;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.ValueProgress = 0;
                ProgressBarContext.DescriptionLabelProgress = "";
                ExportCancelContext.VisibilityCancel = Visibility.Collapsed;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
        /// <summary>
        /// Cancels whichever source is current, so a press during the query stops the query, and a
        /// press during workbook creation reaches the styling loops, which read the same source.
        /// </summary>
        public void CancelGlobalToken() => ExportCancelContext?.CancelGlobalTokenSource?.Cancel();

        /// <summary>
        /// Order matters: the classification must exist before ContentSorterViewModel is built from
        /// it. Concepts are mapped to Search items and start with an empty selection.
        /// </summary>
        private async void LoadInitialResources()
        {
            await InitialicedClassificationCustomer();
            var concept = (await conceptRepository.GetConceptsCollection(DocCredito.AllConcept))?.Select(x => x.ToSearch())?.ToList();
            ConceptContentViewModel = new ContentConceptViewModel(concept, new List<Search>(), "Conceptos");
            ContentVMClassifierCustomer = new ContentSorterViewModel(ClassificationCustomer);
        }
        protected async Task InitialicedClassificationCustomer()=>
            ClassificationCustomer = await GetClassificationAsync(7,12);
        
        /// <summary>
        /// Builds one Classifier per id from min to max inclusive and fills ArrayOfClassifier from
        /// slot 0. For 7..12 that is six entries in slots 0-5, so the array must hold at least max
        /// - min + 1 items. Each entry starts with every value unselected and an empty selection
        /// list, and the repository calls run one after another.
        /// </summary>
        private async Task<Classification> GetClassificationAsync(int min, int max)
        {
                var classifier_ = new Classification();
                int index = 0;
                for (int i = min; i <= max; i++)
                {
                    classifier_.ArrayOfClassifier[index++] = new Classifier
                    {
                        Name = await classificationRepository.GetNameClassification(i),
                        ValuesNotSelect = await classificationRepository.GetValuesClasification(i),
                        ValuesSelect = new List<ClassificationValue>()
                    };
                }
                return classifier_;
        }
        
        /// <summary>
        /// Runs on a pool thread and returns the inner task. Success is Task.FromResult(true), and
        /// any exception becomes a faulted task, so the caller's await rethrows it. The token
        /// passed to Task.Run only decides whether the work starts; cancellation during styling
        /// relies on the token read in MultisheetStyleApplyData.
        /// </summary>
        protected Task<bool> CreateExcel(string filename, List<PendingBalanceDocument> list, CancellationTokenSource cancellationTokenSource,FilterCollectionIndicator filterExport)
        {
            return Task.Run(() =>
            {
                Excel.Application excelApp = null;
                Excel.Workbook workbook = null;
                List<WorksheetProperties> WSpList = null;
                try
                {
                    // Only the cursor is set through the dispatcher; the progress bar properties
                    // are written directly from this pool thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
                    ProgressBarContext.IsIndeterminate = true;
                    ProgressBarContext.DescriptionLabelProgress = "Inicializando Instancia de Excel";
                    ProgressBarContext.VisibilityProgress = Visibility.Visible;
                    excelApp = new Excel.Application();
                    workbook = excelApp.Workbooks.Add();

                    var ColumnTitles = new List<object>()
                    {
                        "",
                        "#","Código","Razón Social","Fecha","Serie","Folio","Vencimiento","Total","Pendiente"
                    };
                    // The workbook's first sheet is reused as sheet one; more sheets are appended
                    // only when rows overflow.
                    WSpList = new List<WorksheetProperties>() { 
                        MultiSheetAddPreConfigurationWorksheet(workbook, (Excel.Worksheet)workbook.Worksheets[1], ColumnTitles.Count) 
                    };
                
                    ProgressBarContext.DescriptionLabelProgress = "Agrupando Datos";
                    // Labels for the eight bands, built from the same boundaries as the grouping.
                    // With -45..45 they read "46 + vencido", "45 - 31 vencido", "30 - 16 vencido",
                    // "15 - 1 vencido", "0 - 14 por vencer", "15 - 29 por vencer", "30 - 44 por
                    // vencer" and "45 + por vencer". The overdue labels flip the sign so they show
                    // positive day counts.
                    Dictionary<int, string> LTitle=new Dictionary<int, string>() { 
                        { 1, $"{((filterExport.Rangue[0] - 1) * -1)} + vencido" },
                        { 2, $"{(filterExport.Rangue[0] * -1)} - {((filterExport.Rangue[1] - 1) * -1)} vencido" },
                        { 3, $"{(filterExport.Rangue[1] * -1)} - {((filterExport.Rangue[2] - 1) * -1)} vencido" },
                        { 4, $"{(filterExport.Rangue[2] * -1)} - {((filterExport.Rangue[3] - 1) * -1)} vencido" },
                        { 5, $"{filterExport.Rangue[3]} - {(filterExport.Rangue[4] - 1)} por vencer" },
                        { 6, $"{filterExport.Rangue[4]} - {(filterExport.Rangue[5] - 1)} por vencer"  },
                        { 7, $"{filterExport.Rangue[5]} - {(filterExport.Rangue[6] - 1)} por vencer"  },
                        { 8, $"{filterExport.Rangue[6]} + por vencer" }
                    };
                    // Each document gets the key of the highest boundary it reaches: key 1 for
                    // Days below Rangue[0], key 8 for Days at or above Rangue[6]. With the
                    // boundaries above, Days = -20 passes -45 and -30 but not -15, giving key 3
                    // ("30 - 16 vencido"), and Days = 0 gives key 5. A band with no documents
                    // produces no group, so it gets no title or total.
                    var Box = list.AsParallel().WithDegreeOfParallelism(UtilitiesForParallelism.GetDegreeOfParallelismFromPercentProcessor())
                                                .GroupBy(ItemSingle => (
                                                    ItemSingle.Days >= filterExport.Rangue[0] ?
                                                    ItemSingle.Days >= filterExport.Rangue[1] ?
                                                    ItemSingle.Days >= filterExport.Rangue[2] ?
                                                    ItemSingle.Days >= filterExport.Rangue[3] ?
                                                    ItemSingle.Days >= filterExport.Rangue[4] ?
                                                    ItemSingle.Days >= filterExport.Rangue[5] ?
                                                    ItemSingle.Days >= filterExport.Rangue[6] ? 8 : 7 : 6 : 5 : 4 : 3 : 2 : 1))
                                                    .Select(itemGroup => {
                                                        // Within a band, documents are ordered by Days and
                                                        // their Number is overwritten with 1, 2, 3…, so the
                                                        // # column restarts in every band. The final OrderBy
                                                        // lists bands from most overdue to furthest due.
                                                        int number = 1;
                                                        return (itemGroup.Key, 
                                                        itemGroup.OrderBy(x => x.Days).Select(x => {x.Number = number++; return x; }).ToList());
                                                    })
                                                .OrderBy(itemGroup => itemGroup.Key);
                    // Maps one document to a row for columns A..J. Dates are written as
                    // =DATE(year,month,day) formulas, so Excel stores real dates whatever the
                    // machine's date format.
                    Func<PendingBalanceDocument, object[]> selector = item =>
                        new object[]
                        {
                            string.Empty,
                            item.Number,
                            UtilitiesForExcel.NormaliceTextCodesForExcel(item.CodeCustomer),
                            item.NameCustomer,
                            $"=DATE({item.Date:yyyy,MM,dd})",
                            item.Serie,
                            item.Invoice,
                            $"=DATE({item.ExpirationDate:yyyy,MM,dd})",
                            item.TOTAL,
                            item.Outstanding,
                        };

                    string TitleHeaderOfRow;
                    ProgressBarContext.DescriptionLabelProgress = "Procesando Datos";      ProgressBarContext.ValueProgress = 0;
                    ProgressBarContext.IsIndeterminate = false;
                    // Progress counts documents across all bands, e.g. three bands of 100
                    // documents move the bar from 1 to 300.
                    int StartValueProgres = 1;
                    int EndValueProgres = Box.Select(x => x.Item2.Count()).Sum();
                    
                    // Every band appends the same block to the current sheet, and RowIteration
                    // always names the row the next appended array will occupy. Starting at row 8
                    // with three documents, the title is at 8, column titles at 9, data at 10-12,
                    // a blank at 13 and the total at 14, leaving RowIteration at 15. The stored
                    // coordinates assume the arrays land on consecutive rows from
                    // RowInitialValues.
                    foreach (var itemGroup in Box)
                    {
                        if (!LTitle.TryGetValue(itemGroup.Key, out TitleHeaderOfRow)) TitleHeaderOfRow = string.Empty;
                        // Rows per sheet stay under 1,000,000, below Excel's row limit, and the
                        // extra 5 leaves room for a band's title, column titles, blank and total
                        // rows. A band that fits goes to the else branch; otherwise this branch
                        // may split it across sheets.
                        if ((WSpList[WSpList.Count - 1].RowIteration + itemGroup.Item2.Count() + 5) > 1000000)
                        {
                            // A new sheet is started only when the current one already holds rows,
                            // so a large first band begins on the empty first sheet instead of
                            // leaving it blank.
                            if (WSpList[WSpList.Count - 1].RowIteration > WSpList[WSpList.Count - 1].RowInitialValues)
                                WSpList.Add(MultiSheetAddPreConfigurationWorksheet(workbook, (Excel.Worksheet)workbook.Worksheets.Add(After: workbook.Sheets[workbook.Sheets.Count]), ColumnTitles.Count));
                            WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[1] { TitleHeaderOfRow });
                            // Title coordinates store the title row and the column-titles row
                            // below it; the styling pass uses the second one.
                            WSpList[WSpList.Count - 1].CoordinatesTitleEntity.Add((WSpList[WSpList.Count - 1].RowIteration, WSpList[WSpList.Count - 1].RowIteration + 1));
                            WSpList[WSpList.Count - 1].RowIteration++;
                            WSpList[WSpList.Count - 1].ListOfArraysRows.Add(ColumnTitles.ToArray());
                            WSpList[WSpList.Count - 1].RowIteration++;
                            int CoordenatesInitial = WSpList[WSpList.Count - 1].RowIteration;
                            foreach (var item in itemGroup.Item2)
                            {
                                // Mid-band split: the part written so far is closed with its own
                                // data coordinates, blank row and total. A new sheet then gets the
                                // band title and column titles again, and CoordenatesInitial
                                // restarts at its first data row, so each segment total covers
                                // only its own sheet's rows.
                                if ((WSpList[WSpList.Count - 1].RowIteration + 5) > 1000000)
                                {
                                    WSpList[WSpList.Count - 1].CoordinatesDataEntity.Add((CoordenatesInitial, WSpList[WSpList.Count - 1].RowIteration - 1));

                                    WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[1] { "" });
                                    WSpList[WSpList.Count - 1].RowIteration++;
                                    // At this point RowIteration - 1 is the blank row just added,
                                    // so the SUM range runs from the first data row through that
                                    // blank, which adds nothing. Column H carries the text Total
                                    // Segmento that the grand total's SUMIF looks for.
                                    WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[]
                                    {
                                        "","","","","","","","Total Segmento",
                                        $"=SUM(I{CoordenatesInitial}:I{WSpList[WSpList.Count - 1].RowIteration - 1})",
                                        $"=SUM(J{CoordenatesInitial}:J{WSpList[WSpList.Count - 1].RowIteration - 1})",
                                    });
                                    // A segment total occupies a single row, stored as (row, row).
                                    WSpList[WSpList.Count - 1].CoordinatesImportsTotEntity.Add((WSpList[WSpList.Count - 1].RowIteration, WSpList[WSpList.Count - 1].RowIteration));
                                    WSpList[WSpList.Count - 1].RowIteration++;
                                    WSpList.Add(MultiSheetAddPreConfigurationWorksheet(workbook, (Excel.Worksheet)workbook.Worksheets.Add(After: workbook.Sheets[workbook.Sheets.Count]), ColumnTitles.Count));
                                    WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[1] { TitleHeaderOfRow });
                                    WSpList[WSpList.Count - 1].CoordinatesTitleEntity.Add((WSpList[WSpList.Count - 1].RowIteration, WSpList[WSpList.Count - 1].RowIteration + 1));
                                    WSpList[WSpList.Count - 1].RowIteration++;
                                    WSpList[WSpList.Count - 1].ListOfArraysRows.Add(ColumnTitles.ToArray());
                                    WSpList[WSpList.Count - 1].RowIteration++;
                                    CoordenatesInitial = WSpList[WSpList.Count - 1].RowIteration;
                                }
                                WSpList[WSpList.Count - 1].ListOfArraysRows.Add(selector(item));
                                WSpList[WSpList.Count - 1].RowIteration++;
                                ProgressBarContext.SetValueProgressNonConcurrent(StartValueProgres++, EndValueProgres);
                            }
                            WSpList[WSpList.Count - 1].CoordinatesDataEntity.Add((CoordenatesInitial, WSpList[WSpList.Count - 1].RowIteration - 1));
                            WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[1] { "" });
                            WSpList[WSpList.Count - 1].RowIteration++;
                            WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[]
                                {
                                    "","","","","","","","Total Segmento",
                                    $"=SUM(I{CoordenatesInitial}:I{WSpList[WSpList.Count - 1].RowIteration - 1})",
                                    $"=SUM(J{CoordenatesInitial}:J{WSpList[WSpList.Count - 1].RowIteration - 1})",
                                });
                            WSpList[WSpList.Count - 1].CoordinatesImportsTotEntity.Add((WSpList[WSpList.Count - 1].RowIteration, WSpList[WSpList.Count - 1].RowIteration));
                            WSpList[WSpList.Count - 1].RowIteration++;
                        }
                        else
                        {
                            // Common case: the band fits on the current sheet, so title, column
                            // titles, data, blank and total are appended with no per-row split
                            // checks.
                            WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[1] { TitleHeaderOfRow });
                            WSpList[WSpList.Count - 1].CoordinatesTitleEntity.Add((WSpList[WSpList.Count - 1].RowIteration, WSpList[WSpList.Count - 1].RowIteration + 1));
                            WSpList[WSpList.Count - 1].RowIteration++;
                            WSpList[WSpList.Count - 1].ListOfArraysRows.Add(ColumnTitles.ToArray());
                            WSpList[WSpList.Count - 1].RowIteration++;
                            int CoordenatesInitial = WSpList[WSpList.Count - 1].RowIteration;
                            foreach (var item in itemGroup.Item2)
                            {
                                WSpList[WSpList.Count - 1].ListOfArraysRows.Add(selector(item));
                                WSpList[WSpList.Count - 1].RowIteration++;
                                ProgressBarContext.SetValueProgressNonConcurrent(StartValueProgres++, EndValueProgres);
                            }
                            WSpList[WSpList.Count - 1].CoordinatesDataEntity.Add((CoordenatesInitial, WSpList[WSpList.Count - 1].RowIteration - 1));
                            WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[1] { "" });
                            WSpList[WSpList.Count - 1].RowIteration++;
                            WSpList[WSpList.Count - 1].ListOfArraysRows.Add(new object[]
                                {
                                    "","","","","","","","Total Segmento",
                                    $"=SUM(I{CoordenatesInitial}:I{WSpList[WSpList.Count - 1].RowIteration - 1})",
                                    $"=SUM(J{CoordenatesInitial}:J{WSpList[WSpList.Count - 1].RowIteration - 1})",
                                });
                            WSpList[WSpList.Count - 1].CoordinatesImportsTotEntity.Add((WSpList[WSpList.Count - 1].RowIteration, WSpList[WSpList.Count - 1].RowIteration));
                            WSpList[WSpList.Count - 1].RowIteration++;
                        }
                    }
                    
                    // Rows are written to the sheets first. The general pass then adds grand
                    // totals below them, using RowIteration as the row after the last segment
                    // total, and the coordinate-based styling runs last.
                    ProgressBarContext.IsIndeterminate = true;
                    ProgressBarContext.DescriptionLabelProgress = "Insertando datos";
                    UtilitiesForExcel.MultisheetDataInserter(WSpList);
                    MultisheetStyleApplyGeneral(WSpList);
                    MultisheetStyleApplyData(WSpList);

                    // Any existing file was deleted before this method ran, so SaveAs creates a
                    // new file; xlNoChange keeps the workbook's access mode.
                    workbook.SaveAs(filename, AccessMode: XlSaveAsAccessMode.xlNoChange);
                    workbook.Close(true);
                    excelApp.Quit();
                    return Task.FromResult(true);
                }
                catch (Exception ex)
                {
                    try { workbook?.Close(false); } catch (System.Runtime.InteropServices.COMException) { }
                    try { excelApp?.Quit(); } catch (System.Runtime.InteropServices.COMException) { }
                    return Task.FromException<bool>(ex);
                }
                finally
                {
                    // Sheet, workbook and application COM references are released on every path;
                    // when an exception occurs, the catch closes the workbook unsaved and quits
                    // Excel first.
                    WSpList?.ForEach(x => Marshal.ReleaseComObject(x.WorksheetAsVariable)); WSpList?.Clear();
                    if (workbook != null) Marshal.ReleaseComObject(workbook);
                    if (excelApp != null) Marshal.ReleaseComObject(excelApp);
                    // Intermediate COM objects (collections, borders, interiors, windows) are
                    // released by running the finalizers of their wrappers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);

            // Writes the report header for columns 1-10 through Headers.HeaderExportWorksheetBy,
            // then returns the sheet's tracking object with data starting at row 8. The progress
            // label and indeterminate flag are saved first and restored afterwards, so adding a
            // sheet mid-loop does not leave the bar stuck on "Generando Hoja de Excel...".
            WorksheetProperties MultiSheetAddPreConfigurationWorksheet(Excel.Workbook workbook, Excel.Worksheet worksheet,int columnsTitleHeader)
            {
                string lastLabelProgress = ProgressBarContext.DescriptionLabelProgress;
                bool lastIsIndeterminate = ProgressBarContext.IsIndeterminate;
                if (!ProgressBarContext.IsIndeterminate)
                    ProgressBarContext.IsIndeterminate = true;
                ProgressBarContext.DescriptionLabelProgress = "Generando Hoja de Excel...";
                var queueManager = new Queue<object>(); queueManager.Enqueue(new object());
                var configurationNew = new ParamsHeaderExportWorksheet();
                configurationNew.Workbook = workbook;
                configurationNew.Worksheet = worksheet;
                configurationNew.FirstColumn = 1 ; configurationNew.LastColumn = 10;
                configurationNew.SystemName = RuntimeEnvironment.SystemName;
                configurationNew.SystemVersion = RuntimeEnvironment.Version;
                configurationNew.DTGeneration = DateTime.Now;
                configurationNew.Company = Settings.Default.CompanyName;
                configurationNew.ExportTitle = "Pronostico de Cobranza";
                configurationNew.DescriptionLabel1 = $"Cliente Inicial: {filterExport.InitialCode} a Cliente Final: {filterExport.FinalCode}";
                configurationNew.DescriptionLabel2 = $"Fecha de Corte: {filterExport.CutOffDate:dd/MM/yyyy}";
                Headers.HeaderExportWorksheetBy(configurationNew);
                ProgressBarContext.DescriptionLabelProgress = lastLabelProgress;
                ProgressBarContext.IsIndeterminate = lastIsIndeterminate;
                return new WorksheetProperties() { RowInitialValues= 8, Worksheet= worksheet, RowIteration=8, Columns= columnsTitleHeader };
            }

            // For each sheet: bolds column A so band titles stand out, adds a Total General row,
            // sets column widths and hides gridlines.
            void MultisheetStyleApplyGeneral(List<WorksheetProperties> WSpList)
            {
                ProgressBarContext.IsIndeterminate = true;
                ProgressBarContext.DescriptionLabelProgress = "Aplicando ajustes generales de hoja";
                foreach (var itemWSp in WSpList)
                {
                    var colLetter = itemWSp.Worksheet.Range[$"A{itemWSp.RowInitialValues}:A{itemWSp.RowIteration}"];
                    if (colLetter != null)
                    {
                        colLetter.Font.Bold = true;
                        Marshal.ReleaseComObject(colLetter);
                    }
                    // The grand total goes one row below RowIteration, leaving an empty row after
                    // the last segment total, and finalRow is that last total row. With
                    // RowIteration 15 the grand total is at row 16 and the SUMIF covers rows 8-14.
                    int globalInitialValue = itemWSp.RowIteration + 1;
                    int finalRow = itemWSp.RowIteration - 1;
                    var colMax = UtilitiesForExcel.GetExcelColumnName(itemWSp.Columns);
                    var colMin = UtilitiesForExcel.GetExcelColumnName(itemWSp.Columns - 1); 
                    // Skipped for a sheet with nothing written, where RowIteration is still 8 and
                    // finalRow is 7.
                    if (finalRow > itemWSp.RowInitialValues)
                    {
                        var RangeTotal = itemWSp.Worksheet.Range[$"H{globalInitialValue}:{colMax}{globalInitialValue}"];
                        if (RangeTotal != null)
                        {
                            RangeTotal.Borders.LineStyle = XlLineStyle.xlContinuous;
                            RangeTotal.Font.Bold = true;
                            var RangeData = RangeTotal.Columns["B:C"] as Range;
                            if (RangeData != null)
                            {
                                RangeData.Value = $"=SUMIF($H{itemWSp.RowInitialValues}:$H{finalRow},\"Total Segmento\", {colMin}{itemWSp.RowInitialValues}:{colMin}{finalRow})";
                                RangeData.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                                Marshal.ReleaseComObject(RangeData);
                            }
                            // Column A of the H..J range is H, which takes the Total General label
                            // and the dark fill.
                            var RangeTitle = RangeTotal.Columns["A"] as Range;
                            if (RangeTitle != null)
                            {
                                RangeTitle.Value = "Total General";
                                RangeTitle.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#343A89");
                                RangeTitle.Font.Color = System.Drawing.Color.White;
                                Marshal.ReleaseComObject(RangeTitle);
                            }
                            Marshal.ReleaseComObject(RangeTotal);
                        }
                    }

                    try
                    {
                        // AutoFit runs first and the fixed widths after it, so column A stays a
                        // 1-wide spacer and the date columns E and H stay 13 wide. The sheet is
                        // activated because gridline display belongs to the active window. COM
                        // errors in this block are ignored, so a layout problem does not abort the
                        // export.
                        itemWSp.Worksheet.Columns.AutoFit();
                        itemWSp.Worksheet.Columns[1].ColumnWidth = 1;
                        itemWSp.Worksheet.Columns[5].ColumnWidth = 13;
                        itemWSp.Worksheet.Columns[8].ColumnWidth = 13;
                        itemWSp.Worksheet.Activate();
                        itemWSp.Worksheet.Application.ActiveWindow.DisplayGridlines = false;
                        UtilitiesForExcel.IncrementColumnWidth(ref itemWSp.WorksheetAsVariable, itemWSp.Columns, itemWSp.Columns - 1, 2);
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                    }
                }
            }
            // Three passes over every sheet, each driven by the coordinates gathered while writing
            // rows: data blocks, segment totals, then column-title rows. Each pass totals its
            // coordinate count for the progress bar and adds each call's return to
            // StartValueProgres, so the next sheet continues from there. Every list is cleared and
            // set to null after its pass, so the method can run only once per set of sheets.
            void MultisheetStyleApplyData(List<WorksheetProperties> WSpList)
            {
                ParallelOptions OptionsDataParallelism = UtilitiesForParallelism.GetParallelOptionsFromPercentProcessor();
                // Uses the token source that is current during the workbook phase, so Cancel
                // reaches these parallel styling calls.
                OptionsDataParallelism.CancellationToken = ExportCancelContext.CancelGlobalTokenSource.Token;
                ProgressBarContext.IsIndeterminate = false;
                ProgressBarContext.DescriptionLabelProgress = "Aplicando estilos a datos";
                int StartValueProgres = 0;
                int EndValueProgres = WSpList.Sum(selector => selector.CoordinatesDataEntity.Count);
                
                var utilitiesExcel = new UtilitiesForExcel();
                foreach (var itemWSp in WSpList)
                {
                    string colMax = UtilitiesForExcel.GetExcelColumnName(itemWSp.Columns);
                    string colMin = UtilitiesForExcel.GetExcelColumnName(itemWSp.Columns-1);
                    StartValueProgres += utilitiesExcel.ApplicationStyleExcelByCoordinates((x) => $"B{x.Item1}:{colMax}{x.Item2}", "Styles Data, " + this.GetType().Name + " , AplicationOfStyles",
                                        OptionsDataParallelism, itemWSp.CoordinatesDataEntity, (range) =>
                                        {
                                            range.Borders.LineStyle = XlLineStyle.xlContinuous;
                                            var RangeNumbers = range.Columns["H:I"] as Range;
                                            if (RangeNumbers != null)
                                            {
                                                RangeNumbers.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                                                Marshal.ReleaseComObject(RangeNumbers);
                                            }
                                        }, ProgressBarContext.SetValueProgressConcurrent, StartValueProgres, EndValueProgres, itemWSp.Worksheet,
                                        (OrBy) => OrBy.Item2 - OrBy.Item1 + 1, (ThBy) => ThBy.Item1);
                    itemWSp.CoordinatesDataEntity.Clear();
                    itemWSp.CoordinatesDataEntity = null;
                }
                ProgressBarContext.DescriptionLabelProgress = "Aplicando estilos a totales de segmento";
                StartValueProgres = 0;
                EndValueProgres = WSpList.Sum(selector => selector.CoordinatesImportsTotEntity.Count);

                foreach (var itemWSp in WSpList)
                {
                    string colMax = UtilitiesForExcel.GetExcelColumnName(itemWSp.Columns);
                    var colMin = UtilitiesForExcel.GetExcelColumnName(itemWSp.Columns - 1);

                    // Segment totals are styled on H..J of their single row, since Item2 equals
                    // Item1. Within that range, A:C map to H..J and column A is the H label cell,
                    // which gets the dark fill.
                    StartValueProgres += utilitiesExcel.ApplicationStyleExcelByCoordinates((x) => $"H{x.Item2}:{colMax}{x.Item2}", "Styles Segments Total, " + this.GetType().Name + " , AplicationOfStyles",
                                                                        OptionsDataParallelism, itemWSp.CoordinatesImportsTotEntity, (range) =>
                                                                        {
                                                                            range.Borders.LineStyle = XlLineStyle.xlContinuous;
                                                                            range.Font.Bold = true;
                                                                            var RangeNumbers = range.Columns["A:C"] as Range;
                                                                            if (RangeNumbers != null)
                                                                            {
                                                                                RangeNumbers.NumberFormat = "$#,##0.00_);[Red]($#,##0.00)";
                                                                                Marshal.ReleaseComObject(RangeNumbers);
                                                                            }
                                                                            var RangeTitle = range.Columns["A"] as Range;
                                                                            if (RangeTitle != null)
                                                                            {
                                                                                RangeTitle.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#343A89");
                                                                                RangeTitle.Font.Color = System.Drawing.Color.White;
                                                                                Marshal.ReleaseComObject(RangeTitle);
                                                                            }

                                                                        }, ProgressBarContext.SetValueProgressConcurrent, StartValueProgres, EndValueProgres, itemWSp.Worksheet,
                                                                        (OrBy) => OrBy.Item2, null);
                    itemWSp.CoordinatesImportsTotEntity.Clear();
                    itemWSp.CoordinatesImportsTotEntity = null;
                }

                ProgressBarContext.DescriptionLabelProgress = "Aplicando estilos a títulos de Segmento";
                StartValueProgres = 0;
                EndValueProgres = WSpList.Sum(selector => selector.CoordinatesTitleEntity.Count);

                foreach (var itemWSp in WSpList)
                {
                    string colMax = UtilitiesForExcel.GetExcelColumnName(itemWSp.Columns);
                    // Item2 of a title coordinate is the column-titles row, so the fill, white
                    // bold font and centering land on B..J of the row just under each band title.
                    StartValueProgres += utilitiesExcel.ApplicationStyleExcelByCoordinates((x) => $"B{x.Item2}:{colMax}{x.Item2}", "Styles Titles Segments, " + this.GetType().Name + " , AplicationOfStyles",
                                                                        OptionsDataParallelism, itemWSp.CoordinatesTitleEntity, (range) =>
                                                                        {
                                                                            range.Interior.Color = System.Drawing.ColorTranslator.FromHtml("#343A89");
                                                                            range.Font.Color = System.Drawing.Color.White;
                                                                            range.Font.Bold = true;
                                                                            range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                                                                        }, ProgressBarContext.SetValueProgressConcurrent, StartValueProgres, EndValueProgres, itemWSp.Worksheet,
                                                                        (OrBy) => OrBy.Item2 - OrBy.Item1 + 1, (ThBy) => ThBy.Item1);
                    itemWSp.CoordinatesTitleEntity.Clear();
                    itemWSp.CoordinatesTitleEntity = null;
                }
            }
        }
    }
}
