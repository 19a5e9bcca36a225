/*
 * Drives a dialog that computes and saves a payment score ("CP") for one customer. At construction
 * it resolves the customer, falling back to the first one, and shows the first-document and
 * last-analysis dates. It also loads the concepts for the default sale type. The process command
 * picks a start date from the checks and loads the customer's documents filtered by the checked
 * concepts. ProcessCPByDocs then scores each document and averages the scores, weighted by
 * document totals, into one customer value, which is saved before the window closes. One run at a
 * time is enforced through _isExecutingProcessCommand, and CancelTokenGlobal is the shared token
 * that the cancel command trips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Components.SearchAproximation;
using Tablero_Comercial.UI.Dashboard.SalesandTops;
using Tablero_Comercial.UI.Dialogs.SelectConcept;

namespace Tablero_Comercial.UI.Dashboard.CollectionIndicators.CustomerAnalysisAssistanceDialog
{
    internal class CustomerAnalysisAssistanceDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// The repositories are created inline. LoadInitialResources reads CustomerRepository
        /// through an `as` cast to CustumerRepository, so with any other implementation
        /// customerRepo would be null there.
        /// </summary>
        protected readonly ICustumerRepository CustomerRepository = new CustumerRepository();
        protected readonly IAnalisClienteRepository _analisClienteRepository = new AnalisClienteRepository();
        protected readonly ICompanyRepository CompanyRepository = new CompanyRepository();
        protected readonly IConceptRepository ConceptRepository = new ConceptRepository();
        private System.Windows.Window Win;
        /// <summary>
        /// A fresh source replaces this one at the start of every run, so CanCancel turns true
        /// again once a new run begins, even after an earlier cancel.
        /// </summary>
        protected CancellationTokenSource CancelTokenGlobal = new CancellationTokenSource();

        /// <summary>
        /// Read once per run in ProcessCPByDocs and passed unchanged to CalculateDocumentCP for
        /// every document.
        /// </summary>
        private double _valueLimitRemanente;
        #region Commands

        /// <summary>
        /// The Ids of the checked items are joined with commas into the concept filter sent to the
        /// repository; for example, checked Ids 3 and 7 become "3,7".
        /// </summary>
        public List<SelectItem> ConceptList { get; set; }

        public double ValueLimitRemanente
        {
            get => _valueLimitRemanente;
            set { _valueLimitRemanente = value; OnPropertyChanged("ValueLimitRemanente"); }
        }

        private ItemComboEnum _typeConceptItem;
        public ItemComboEnum TypeConceptItem { get => _typeConceptItem; set { _typeConceptItem = value; OnPropertyChanged("TypeConceptItem"); } }

        /// <summary>
        /// Each option carries the DocCredito value that is cast back when concepts are loaded;
        /// LoadInitialResources selects the first entry, AllConcept.
        /// </summary>
        private List<ItemComboEnum> _typeConceptList = new List<ItemComboEnum>()
        {
            new ItemComboEnum(){ Id =1, Description="Contado / Crédito", EnumItem = DocCredito.AllConcept},
            new ItemComboEnum(){ Id =1, Description="Contado", EnumItem = DocCredito.Contado},
            new ItemComboEnum(){ Id =1, Description="Crédito", EnumItem =  DocCredito.Credito}
        };
        public List<ItemComboEnum> TypeConceptList { get => _typeConceptList; set { _typeConceptList = value; OnPropertyChanged("TypeConceptList"); } }

        /// <summary>
        /// Takes precedence over IsCheckedFrom in the start-date switch, so the From date only
        /// applies while this is unchecked.
        /// </summary>
        private bool _isCheckedAllDocs = true;
        public bool IsCheckedAllDocs { get => _isCheckedAllDocs; set { _isCheckedAllDocs = value; OnPropertyChanged("IsCheckedAllDocs"); } }

        private bool _isCheckedFrom;
        public bool IsCheckedFrom { get => _isCheckedFrom; set { _isCheckedFrom = value; OnPropertyChanged("IsCheckedFrom"); } }

        /// <summary>
        /// Shown only while ExecuteProcessCommand runs; the finally block collapses it again.
        /// </summary>
        private System.Windows.Visibility _visiblityCancel = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility VisibilityCancel { get => _visiblityCancel; set { _visiblityCancel = value; OnPropertyChanged("VisibilityCancel"); } }

        /// <summary>
        /// Overwritten by UpdateInfoCustomerInScreen with the customer's first document date, or
        /// today when the repository has none.
        /// </summary>
        private DateTime _initialDate = DateTime.Today.Date;
        public DateTime InitialDate
        {
            get => _initialDate;
            set
            {
                _initialDate = value;
                OnPropertyChanged("InitialDate");
            }
        }

        /// <summary>
        /// Holds a dd/MM/yyyy string or "Sin Análisis", set only by UpdateInfoCustomerInScreen.
        /// </summary>
        private string _dateLastAnalisys;
        public string DateLastAnalysis { get => _dateLastAnalisys; set { _dateLastAnalisys = value; OnPropertyChanged("DateLastAnalysis"); } }

        private string _dateLastAnalisysFrom;
        public string DateLastAnalisysFrom { get => _dateLastAnalisysFrom; set { _dateLastAnalisysFrom = value; OnPropertyChanged("DateLastAnalisysFrom"); } }

        private Search _SearchCustomerSelect;
        public Search SearchCustomerSelect
        {
            get => _SearchCustomerSelect;
            set
            {
                _SearchCustomerSelect = value;
                OnPropertyChanged("SearchCustomerSelect");
            }
        }

        private string _DescriptionLabelProgress = string.Empty;
        public string DescriptionLabelProgress
        {
            get => _DescriptionLabelProgress;
            set
            {
                _DescriptionLabelProgress = value;
                OnPropertyChanged("DescriptionLabelProgress");
            }
        }

        private System.Windows.Visibility _VisibilityProgress = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility VisibilityProgress
        {
            get => _VisibilityProgress;
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged("VisibilityProgress");
            }
        }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get => _IsIndeterminate;
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged("IsIndeterminate");
            }
        }

        /// <summary>
        /// A fraction from 0 to 1 during document scoring, not a percentage; 3 of 8 groups gives
        /// 0.375, which rounds away from zero to 0.38.
        /// </summary>
        private double _ValueProgress;
        public double ValueProgress
        {
            get => _ValueProgress;
            set
            {
                _ValueProgress = value;
                OnPropertyChanged("ValueProgress");
            }
        }

        public System.Windows.Input.ICommand ExeProcessCommand { get; protected set; }
        public System.Windows.Input.ICommand CancelCommand { get; protected set; }
        public System.Windows.Input.ICommand SelectChangedCommand { get; protected set; }
        public System.Windows.Input.ICommand ConceptCommand { get; protected set; }
        #endregion

        /// <summary>
        /// Runs from the constructor without being awaited. An id of -1 or lower skips the lookup.
        /// A null lookup result falls back to the first customer, and the screen is refreshed only
        /// when some customer was found.
        /// </summary>
        private async void LoadInitialResources(int idCustomer)
        {
            ISearchRepository customerRepo = CustomerRepository as CustumerRepository;

            if (idCustomer > -1)
                SearchCustomerSelect = await customerRepo.GetElementById(idCustomer);

            if (SearchCustomerSelect == null) SearchCustomerSelect = await customerRepo.GetFirstElement(TypeCustomerProvider.Custumer);

            if(SearchCustomerSelect!=null) await UpdateInfoCustomerInScreen(SearchCustomerSelect.Id);
            TypeConceptItem = TypeConceptList?.FirstOrDefault();
            // Concepts load only after the sale type is set, because the cast reads
            // TypeConceptItem.EnumItem, and a null TypeConceptItem would throw here.
            ConceptList = await ConceptRepository.GetConceptsCollection((DocCredito)TypeConceptItem.EnumItem);
        }

        /// <summary>
        /// Each command's predicate is re-evaluated whenever CommandManager requeries, which is why
        /// the run flag is followed by InvalidateRequerySuggested calls.
        /// </summary>
        public CustomerAnalysisAssistanceDialogViewModel()
        {
            ExeProcessCommand = new ViewModelCommand(new Action<object>(ExecuteProcessCommand), new Predicate<object>(CanProcessCommand));
            CancelCommand = new ViewModelCommand(new Action<object>(ExecuteCancelCommand), new Predicate<object>(CanCancel));
            SelectChangedCommand = new ViewModelCommand(new Action<object>(ExecuteSelChangeCommand), new Predicate<object>(CanSelChangeCommand));
            ConceptCommand = new ViewModelCommand(new Action<object>(ExecuteConceptCommand), new Predicate<object>(CanConceptCommand));
        }

        /// <summary>
        /// Win is set after loading starts, but LoadInitialResources runs synchronously only up to
        /// its first await, which comes before anything it does with the window.
        /// </summary>
        public CustomerAnalysisAssistanceDialogViewModel(int idCustomer, System.Windows.Window window) : this()
        {
            LoadInitialResources(idCustomer);
            Win = window;
        }

        private bool _isExecutingProcessCommand = false;
        /// <summary>
        /// Sequence: read the first document date, choose the start date, fetch documents, score
        /// them, then save and reload if the run was not cancelled. Every exit path, including the
        /// early returns, passes through the finally block that resets the progress UI and
        /// re-enables the commands.
        /// </summary>
        private async void ExecuteProcessCommand(object obj)
        {
            _isExecutingProcessCommand = true; // Deshabilitar comandos
            CommandManager.InvalidateRequerySuggested(); // Actualizar el estado del botón

            CancelTokenGlobal = new CancellationTokenSource(); // reiniciar el token de cancelación
            VisibilityCancel = Visibility.Visible;

            // The selection and date are captured before any await, so changes made in the UI
            // during the run do not alter what gets analyzed or saved. With no customer selected,
            // id is -1.
            var id = SearchCustomerSelect?.Id ?? -1;
            var codeCustomer = SearchCustomerSelect?.Code ?? "";
            var nameCustomer = SearchCustomerSelect?.Name ?? "";
            var initialDate = InitialDate;

            try
            {
            // Obtiene la  fecha del primer documento
            DateTime dateFirstDoc = default(DateTime);
            await Task.Run(async () => { dateFirstDoc = await _analisClienteRepository.GetCustomerFirsDocument(id); });

            //   Se obtiene la fecha dependiendo de los checks marcados
            DateTime dateForRepo;

            // Case 0, with neither box checked, falls into default and behaves like case 1, using
            // the first document date.
            switch (IsCheckedAllDocs ? 1 : IsCheckedFrom ? 2 : 0) //como van los parametros para el algoritmo del analisis que esta en SQL
            {
                case 1:
                default:
                    dateForRepo = dateFirstDoc;
                    break;
                case 2: //si seleccinaron desde una fecha para abajo

                    // Uses the later of the two dates, so the start is never before the first
                    // document. InitialDate wins only when the first document is older.
                    if (dateFirstDoc.CompareTo(initialDate) == -1)
                        dateForRepo = initialDate;
                    else
                        dateForRepo = dateFirstDoc;
                    break;
            }

                IsIndeterminate = true;
                ValueProgress = 0;
                DescriptionLabelProgress = "Consultado datos del repositorio";
                VisibilityProgress = Visibility.Visible;

                List<DocumentAnalysis> ListDoc = null;

                // The token is passed only to Task.Run, so it stops the fetch from starting if
                // cancellation is already requested. The repository call itself does not receive
                // it.
                await Task.Run(async () =>
                    ListDoc = await _analisClienteRepository.GetDocumentAnalyzeCustomer(id, dateForRepo, string.Join(",", ConceptList.Where(x => x.IsChecked == true).Select(x => x.Id))),
                    CancelTokenGlobal.Token);

                // A null or empty result ends the run with a warning; the finally block still
                // restores the UI.
                if (!(ListDoc?.Any() ?? false))
                {
                    MessageBox.Show("El Análisis no podrá ser realizado por que no se han encontrado datos para los filtros actuales", "Mensajes de Análisis", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Returns null only when cancellation was already requested or the list is empty.
                // Both cases are reported as an unsuccessful analysis.
                var CustomerAnalysis = await ProcessCPByDocs(ListDoc, CancelTokenGlobal, System.DateTime.Today);

                if (CustomerAnalysis == null)
                {
                    MessageBox.Show("Análisis de cliente NO termino de forma satisfactoria", "Mensajes de Análisis", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                CustomerAnalysis.IdCustomer = id;
                CustomerAnalysis.Code = codeCustomer;
                CustomerAnalysis.Name = nameCustomer;
                CustomerAnalysis.AnalyzeFrom = dateForRepo;


                // Guardar los valores nuevos calculados

                DescriptionLabelProgress = "Guardando nuevos valores analizados";
                // Cancellation during scoring skips the insert. A null token source counts as
                // cancelled through "?? true". If InsertCustomer returns false, no message appears
                // and the dialog stays open.
                if (!(CancelTokenGlobal?.Token.IsCancellationRequested ?? true) && await _analisClienteRepository.InsertCustomer(CustomerAnalysis))
                {
                    await UpdateInfoCustomerInScreen(id); //Recargar la información

                    MessageBox.Show("Análisis de cliente termino de forma satisfactoria", "Análisis Completado", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Setting DialogResult closes the modal window and reports success to the
                    // caller.
                    Win.DialogResult = true;
                }

            }
            catch (OperationCanceledException )
            {
                // Reached when a Task.Run with the token is cancelled before starting;
                // TaskCanceledException derives from OperationCanceledException.
                MessageBox.Show($"Análisis de cliente NO termino de forma satisfactoria, se origino una cancelación en los procedimientos",
                "Cancelación de Análisis", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception e)
            {
                // Also catches exceptions from scoring, which ProcessCPByDocs returns as a faulted
                // task that rethrows here when awaited.
                MessageBox.Show($"Se produjo una exception no controlada durante el Análisis\nMensaje:{e.Message}\nTipo:{e.GetType().Name}", "Excepciones de Análisis", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            finally
            {
                // Limpiar y restablecer el estado de la interfaz de usuario
                VisibilityCancel = Visibility.Collapsed;
                // Progress is zeroed here so the next run starts from an empty bar.
                VisibilityProgress = Visibility.Collapsed;
                IsIndeterminate = false;
                DescriptionLabelProgress = "";
                ValueProgress = 0;

                _isExecutingProcessCommand = false; // Habilitar comandos
                CommandManager.InvalidateRequerySuggested(); // Actualizar el estado del botón
            }
        }

        /// <summary>
        /// The customer CP is the average of document CPs weighted by document total. For example,
        /// CP 10 on a total of 100 and CP 30 on a total of 300 give (1000 + 9000) / 400 = 25.
        /// dateCompareDue, today in the caller, is passed on for due-date comparisons.
        /// </summary>
        private Task<CustomerAnalysis> ProcessCPByDocs(List<DocumentAnalysis> listDoc, CancellationTokenSource cancellationTokenSource, DateTime dateCompareDue)
        {
            if (cancellationTokenSource.Token.IsCancellationRequested || !(listDoc?.Any() ?? false))
                return Task.FromResult((CustomerAnalysis)null);

            return Task.Run(() =>
            {
                // Copied into a local before the lambdas run, so every document sees the same
                // value even if the property changes mid-run.
                double remainingBalance = ValueLimitRemanente;
                try
                {
                    #region Calcular Cp de clientes
                    if (!IsIndeterminate)
                        IsIndeterminate = true;

                    DescriptionLabelProgress = "Validando y agrupando información de pagos";

                    // Procesar y agrupar documentos
                    var processCPAnalysis = new UseProcessCPAnalysis();
                    // Grouping and exclusions happen inside UseProcessCPAnalysis. The result is a
                    // ParallelQuery, so the Select below may run on several threads.
                    ParallelQuery<IGrouping<int, DocumentAnalysis>> pQueryOfGroupInDoc =
                        processCPAnalysis.GroupPaymentsByDocumentAndValidateExclusions(listDoc, cancellationTokenSource, dateCompareDue);

                    int countProgress = 0;
                    ValueProgress = 0;
                    DescriptionLabelProgress = "Calculando CP de documentos";
                    IsIndeterminate = false;

                    // When there are no groups, or the query is null, both sums are 0, and the
                    // customer CP ends up 0.
                    var (SumCpDocImport, SumDocImport) =
                        (pQueryOfGroupInDoc?.Any() ?? false) ?
                        pQueryOfGroupInDoc
                        .Select(itemGroup =>
                        {
                            var CpDoc = processCPAnalysis.CalculateDocumentCP(itemGroup, cancellationTokenSource, dateCompareDue, remainingBalance);
                            // Progress is the share of groups handled so far, and the property is
                            // only set when the rounded value changes, to limit change
                            // notifications.
                            double progressReport = Math.Round((double)Interlocked.Increment(ref countProgress) / pQueryOfGroupInDoc.Count(), 2, MidpointRounding.AwayFromZero);
                            if (ValueProgress != progressReport)
                                ValueProgress = progressReport;
                            // The document total comes from the first payment in the group, and
                            // that value is both the weight and the denominator.
                            return (CPDoc: (double)CpDoc, TotDoc: (double)itemGroup.First().Total);
                        }).Aggregate(
                        //Calcular CP de cliente
                        (0d, 0d),
                        ((double SumCpDocImport, double SumDocImport) acc, (double CPDoc, double TotDoc) x) =>
                        (acc.SumCpDocImport + (x.CPDoc * x.TotDoc),
                        acc.SumDocImport + x.TotDoc))
                        : (0, 0);

                    IsIndeterminate = true;
                    DescriptionLabelProgress = "Calculando CP de Cliente";

                    // A zero sum of totals yields CP 0 instead of dividing by zero.
                    double finalCPCustomer = SumDocImport != 0 ? SumCpDocImport / SumDocImport : 0;

                    // The final object is built from the full document list and the averaged CP.
                    // The caller then fills in the customer identity and start date.
                    return Task.FromResult(processCPAnalysis.GetCustomerAnalysisByIntegrateInfo(listDoc, finalCPCustomer, dateCompareDue)); ;

                    #endregion
                }
                catch (Exception exception)
                {
                    // The exception is returned as a faulted task instead of being thrown, and
                    // ExecuteProcessCommand's general catch shows it.
                    return Task.FromException<CustomerAnalysis>(exception);
                }
            }, cancellationTokenSource?.Token ?? new CancellationTokenSource().Token);
        }


        /// <summary>
        /// Requires the runtime access flag, and blocks a second run while one is still in
        /// progress.
        /// </summary>
        private bool CanProcessCommand(object obj)
        {
            return RuntimeEnvironment.ProcessCustomerAnalysisAccess && !_isExecutingProcessCommand;
        }

        //Comando para cancelar las operaciones en las clases /
        protected virtual bool CanCancel(object obj) => !CancelTokenGlobal.Token.IsCancellationRequested;
        /// <summary>
        /// Expects the clicked Button as the command parameter and hides it while the shared token
        /// is cancelled. CanCancel then stays false until the next run replaces the token source.
        /// </summary>
        protected async void ExecuteCancelCommand(object obj)
        {
            await Task.WhenAll(CancelOp(obj as System.Windows.Controls.Button), ExecuteCancel());

            CommandManager.InvalidateRequerySuggested();
        }
        private static Task CancelOp(System.Windows.Controls.Button Btn)
        {
            Btn.Visibility = Visibility.Collapsed;
            return Task.CompletedTask;
        }
        private Task ExecuteCancel()
        {
            CancelTokenGlobal.Cancel();
            return Task.CompletedTask;
        }
        #region Combobox para seleccionar la opción del Concepto CP
        /// <summary>
        /// Enabled only when a sale type is selected, because the handler casts
        /// TypeConceptItem.EnumItem.
        /// </summary>
        protected bool CanSelChangeCommand(object obj) => (TypeConceptList?.Any() ?? false) && TypeConceptItem != null;

        protected async void ExecuteSelChangeCommand(object c)
        {
            // Reloading replaces the list, so concept checks made for the previous sale type are
            // dropped.
            ConceptList = await ConceptRepository.GetConceptsCollection((DocCredito)TypeConceptItem.EnumItem);
        }
        #endregion
        /// <summary>
        /// Concept editing is locked during a run, because the run reads the checked concepts.
        /// </summary>
        private bool CanConceptCommand(object obj) => (ConceptList?.Any() ?? false) && !_isExecutingProcessCommand;

        private void ExecuteConceptCommand(object obj)
        {
            // The selector edits the current list. Only an OK result replaces it with
            // dialog.Items; cancelling keeps the previous selection.
            var dialog = new DialogSelectConceptView(Win, ConceptList, "Concepto");
            if (dialog.ShowDialog() ?? false)
                ConceptList = dialog.Items;
        }

        /// <summary>
        /// Dates at or before the fixed cutoff in the code count as "no data" from the repository.
        /// Both lookups run on the thread pool, and the results are written straight to the bound
        /// properties.
        /// </summary>
        private async Task UpdateInfoCustomerInScreen(int idCustomer)
        {
            await Task.Run(async () =>
            {
                DateTime initialDate = await _analisClienteRepository.GetCustomerFirsDocument(idCustomer);
                CustomerAnalysis resultAnalysis = await _analisClienteRepository.GetCustomerAnalysisBy(idCustomer);

                // Without a real first document the start date defaults to today, so the From
                // option has a usable value.
                InitialDate = initialDate <= new DateTime(1900, 1, 1) ? DateTime.Today : initialDate;

                // The last-analysis date decides both labels; when there is no analysis, the From
                // label also shows "Sin Análisis".
                if (resultAnalysis.LastUpdate <= new DateTime(1900, 1, 1))
                {
                    DateLastAnalysis = "Sin Análisis";
                    DateLastAnalisysFrom = "Sin Análisis";
                }
                else
                {
                    DateLastAnalysis = $"{resultAnalysis.LastUpdate:dd/MM/yyyy}";
                    DateLastAnalisysFrom = $"{resultAnalysis.AnalyzeFrom:dd/MM/yyyy}";
                }
            });

        }
    }
}
