/*
 * Drives a dialog that analyses the payment behaviour of a given list of customers and stores one
 * result per customer. When the user runs the process, each customer is analysed on its own
 * thread-pool task: the earliest document date is read, the checked concepts filter the documents,
 * and the per-document figures are weighted by document total into one figure. All tasks share a
 * progress counter, a lock and one cancellation source, which the cancel command trips. Once every
 * task has finished, the results are inserted one by one on a background task, and a message
 * reports how many inserts succeeded and how many failed. Controls and commands are re-enabled at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.UseCases;
using Tablero_Comercial.Entities.Database;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.Dashboard.SalesandTops;
using Tablero_Comercial.UI.Dialogs.SelectConcept;

namespace Tablero_Comercial.UI.Analysis.CustomerAnalysisGroup
{
    /// <summary>
    /// Asistente de análisis de un grupo de clientes, calcula y guarda el análisis de cada cliente.
    /// </summary>
    internal class CustomerAnalysisGroupAssistanceDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Owner window. It is passed to the concept dialog and closed through DialogResult after a
        /// successful save. Only the two-argument constructor sets it.
        /// </summary>
        private System.Windows.Window Win;

        /// <summary>
        /// Customers to analyse. While it is null or empty, CanProcessCommand keeps the process
        /// disabled.
        /// </summary>
        private List<Entities.Domain.CustomerAnalysis> CustomerList;

        /// <summary>
        /// Concepts offered for filtering. Only items with IsChecked set are sent to the document
        /// query. Changing the sale type reloads the list, and the concept dialog can replace it.
        /// </summary>
        public List<SelectItem> ConceptList { get; set; }

        /// <summary>
        /// True while a run is in progress. It blocks a second run and the concept dialog until the
        /// finally block clears it.
        /// </summary>
        private bool _isExecutingProcessCommand = false;

        //Propiedades
        private double _valueLimitRemanente;

        /// <summary>
        /// Read once per customer and passed as the remaining balance to CalculateDocumentCP for
        /// every document of that customer.
        /// </summary>
        public double ValueLimitRemanente { get => _valueLimitRemanente; set { _valueLimitRemanente = value; OnPropertyChanged(nameof(ValueLimitRemanente)); } }

        private ItemComboEnum _typeConceptItem;

        /// <summary>
        /// Selected sale type. Its EnumItem is cast to DocCredito to fetch the matching concepts.
        /// </summary>
        public ItemComboEnum TypeConceptItem { get => _typeConceptItem; set { _typeConceptItem = value; OnPropertyChanged(nameof(TypeConceptItem)); } }

        /// <summary>
        /// The first entry covers both cash and credit and is the default that LoadInitialResources
        /// selects.
        /// </summary>
        private List<ItemComboEnum> _typeConceptList = new List<ItemComboEnum>()
            {
                new ItemComboEnum(){Id = 1, Description = "Contado / Crédito", EnumItem = DocCredito.AllConcept},
                new ItemComboEnum(){Id = 1, Description = "Contado", EnumItem = DocCredito.Contado},
                new ItemComboEnum(){Id = 1, Description = "Crédito", EnumItem = DocCredito.Credito},
            };

        public List<ItemComboEnum> TypeConceptList { get => _typeConceptList; set { _typeConceptList = value; OnPropertyChanged(nameof(TypeConceptList)); } }

        /// <summary>
        /// Checked means mode 1, which analyses from the customer's first document. It takes
        /// precedence over IsCheckedFrom.
        /// </summary>
        private bool _isCheckedAllDocs = true;
        /// <summary>
        /// CheckBox to analyze all the documents.
        /// </summary>
        public bool IsCheckedAllDocs { get => _isCheckedAllDocs; set { _isCheckedAllDocs = value; OnPropertyChanged(nameof(IsCheckedAllDocs)); } }

        /// <summary>
        /// Used only when IsCheckedAllDocs is false. It selects mode 2, which starts at the later
        /// of InitialDate and the first document.
        /// </summary>
        private bool _isCheckedFrom = false;
        /// <summary>
        /// CheckBox to analyze the documents from the initial date.
        /// </summary>
        public bool IsCheckedFrom { get => _isCheckedFrom; set { _isCheckedFrom = value; OnPropertyChanged(nameof(IsCheckedFrom)); } }

        private System.Windows.Visibility _visiblityCancel = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Visibility of the Cancel Button.
        /// </summary>
        public Visibility VisibilityCancel { get => _visiblityCancel; set { _visiblityCancel = value; OnPropertyChanged(nameof(VisibilityCancel)); } }

        private System.DateTime _initialDate = DateTime.Today.Date;
        /// <summary>
        /// Initial date for analysis.
        /// </summary>
        public DateTime InitialDate { get => _initialDate; set { _initialDate = value; OnPropertyChanged(nameof(InitialDate)); } }

        private string _DescriptionLabelProgress = string.Empty;
        ///<summary>
        ///Description progress bar label
        ///</summary>
        public string DescriptionLabelProgress { get => _DescriptionLabelProgress; set { _DescriptionLabelProgress = value; OnPropertyChanged(nameof(DescriptionLabelProgress)); } }

        private Visibility _VisibilityProgress = Visibility.Collapsed;
        ///<summary>
        ///Visibility of the progress bar
        ///</summary>
        public Visibility VisibilityProgress { get => _VisibilityProgress; set { _VisibilityProgress = value; OnPropertyChanged(nameof(VisibilityProgress)); } }

        private bool _IsIndeterminate = false;
        ///<summary>
        ///Indeterminate state of the progress bar
        ///</summary>
        public bool IsIndeterminate { get => _IsIndeterminate; set { _IsIndeterminate = value; OnPropertyChanged(nameof(IsIndeterminate)); } }

        /// <summary>
        /// Holds a fraction from 0 to 1 rounded to two decimals, both during the analysis and
        /// during the save.
        /// </summary>
        private double _ValueProgress = 0;
        ///<summary>
        ///Value label for progress bar
        ///</summary>
        public double ValueProgress { get => _ValueProgress; set { _ValueProgress = value; OnPropertyChanged(nameof(ValueProgress)); } }

        /// <summary>
        /// Commands of the view model.
        /// </summary>
        public System.Windows.Input.ICommand ExeProcessCommand { get; protected set; }
        public System.Windows.Input.ICommand CancelCommand { get; protected set; }
        public System.Windows.Input.ICommand SelectChangedCommand { get; protected set; }
        public System.Windows.Input.ICommand ConceptCommand { get; protected set; }

        /// <summary>
        /// Repo
        /// </summary>
        protected readonly ICustumerRepository CustomerRepository;
        /// <summary>
        /// Repo
        /// </summary>
        protected readonly ICompanyRepository CompanyRepository;
        /// <summary>
        /// Repo
        /// </summary>
        protected readonly IConceptRepository ConceptRepository;

        /// <summary>
        /// Constructor vacio, inicializa comandos y variables de clase, ademas garga las primeras cargas de recursos a los view model.
        /// </summary>
        public CustomerAnalysisGroupAssistanceDialogViewModel()
        {
            //Conexiones de comandos con metodos de ejecucion
            ExeProcessCommand = new ViewModelCommand(ExecuteProcessCommand, CanProcessCommand);
            // Cancel is available until the current token source has been cancelled. A new source
            // is created at the start of each run.
            CancelCommand = new ViewModelCommand(ExecuteCancelCommand, CanCancel);
            SelectChangedCommand = new ViewModelCommand(ExecuteSelChangeCommand, CanSelChangeCommand);
            ConceptCommand = new ViewModelCommand(ExecuteConceptCommand, CanConceptCommand);

            //Conexion de instanccias de los repositorios
            CustomerRepository = new CustumerRepository();
            CompanyRepository = new CompanyRepository();
            ConceptRepository = new ConceptRepository();

            //Carga de recursos
            LoadInitialResources();
        }
        /// <summary>
        /// async void is called from the constructor, so the constructor returns before ConceptList
        /// is filled. Until then ConceptList is null and CanConceptCommand stays false.
        /// </summary>
        private async void LoadInitialResources()
        {
            TypeConceptItem = TypeConceptList?.FirstOrDefault();
            ConceptList = await ConceptRepository.GetConceptsCollection((DocCredito)TypeConceptItem.EnumItem);
        }

        /// <summary>
        /// Constructor para inicializar la vista de asistencia de analisis.
        /// </summary>
        /// <param name="customerList">Lista de clientes para llevar a cabo proceso de analisis</param>
        /// <param name="window">ventana o contenedor de la vista</param>
        public CustomerAnalysisGroupAssistanceDialogViewModel(List<Entities.Domain.CustomerAnalysis> customerList, Window window) : this()
        {
            CustomerList = customerList;
            Win = window;
        }

        /// <summary>
        /// Enabled only when the runtime access flag is set, at least one customer is loaded and no
        /// run is active.
        /// </summary>
        private bool CanProcessCommand(object obj)
        {
            if (RuntimeEnvironment.ProcessCustomerAnalysisAccess)
                if (CustomerList?.Any() == true)
                    return !_isExecutingProcessCommand;
            return false;
        }
        /// <summary>
        /// Runs in this order: lock the commands, analyse all customers in parallel, stop if
        /// cancelled, save the results, report, and close. The finally block always restores the UI
        /// state and the render mode.
        /// </summary>
        private async void ExecuteProcessCommand(object obj)
        {
            // Render mode is Default for the duration of the run. The finally block sets it to
            // SoftwareOnly.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;

            _isExecutingProcessCommand = true;
            CommandManager.InvalidateRequerySuggested();

            // A fresh source each run keeps a cancel from an earlier run from stopping this one,
            // and it makes CanCancel true again.
            CancelTokenGlobal = new CancellationTokenSource();
            VisibilityCancel = Visibility.Visible;



            // Mode 1 means all documents, mode 2 means from InitialDate, and 0 falls to the
            // default case, which ProcessCPIndividual treats like mode 1.
            var modeToExecute = IsCheckedAllDocs ? 1 : IsCheckedFrom ? 2 : 0;

            //Variable control process
            ValueProgress = 0;
            IsIndeterminate = false;
            DescriptionLabelProgress = "Procesando Clientes";
            VisibilityProgress = Visibility.Visible;

            try
            {
                // DateTime.Today is the comparison date for due dates. If any customer task
                // faults, the await rethrows and the catch blocks below handle it.
                var result = await ProcessCPMassive(CustomerList, CancelTokenGlobal, InitialDate, DateTime.Today, modeToExecute);

                if (result == null)
                {
                    MessageBox.Show("Análisis de cliente NO termino de forma satisfactoria", "Mensajes de Análisis", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //Validate Cancelation
                if (CancelTokenGlobal?.Token.IsCancellationRequested == true)
                    return;

                //Save Datas
                var countConfirm = 0;
                var countDefeact = 0;
                var countProgress = 0d;
                // Number of analysed customers, including null entries, so the save progress
                // reaches 1 only after every entry has been visited.
                var maxProgress = result.Count();

                // The inserts run on the thread pool, with each insert awaited before the next
                // starts. The counters are local variables captured by the lambda.
                await Task.Run(async () =>
                {
                    ValueProgress = 0;
                    IsIndeterminate = false;
                    DescriptionLabelProgress = "Guardando nuevos valores analizados";

                    var analisClienteRepository = new AnalisClienteRepository();

                    foreach (var resultItem in result)
                    {
                        if (resultItem != null)
                        {
                            // A false result from the insert counts as a rejected update rather
                            // than an exception.
                            if (await analisClienteRepository.InsertCustomer(resultItem))
                                countConfirm++;
                            else
                                countDefeact++;
                        }

                        countProgress++;
                        // Example: after 2 of 3 results, 2/3 = 0.666… rounds to 0.67. The property
                        // is written only when the rounded value changes.
                        var progressBarValue = Math.Round(countProgress / maxProgress, 2, MidpointRounding.AwayFromZero);
                        if (ValueProgress != progressBarValue)
                            ValueProgress = progressBarValue;
                    }
                });

                MessageBox.Show($"\nActualizaciones confirmadas a base de datos:{countConfirm}"
                    + $"\nActualizaciones rechazadas a base de datos:{countDefeact}", "Análisis Completado", MessageBoxButton.OK, MessageBoxImage.Information);

                // Setting DialogResult closes the dialog and reports success to the caller. It is
                // reached only after the save loop has completed.
                Win.DialogResult = true;
            }
            catch (OperationCanceledException)
            {
                // Reached when Task.Run refuses to start a customer task because the token was
                // already cancelled, or when the analysis code throws on cancellation.
                MessageBox.Show("Análisis de cliente NO termino de forma satisfactoria, se origino una cancelación en los procedimientos", "Cancelación de Análisis", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception exp)
            {
                // Any other exception, including one raised by a single customer's analysis,
                // aborts the whole run and saves nothing.
                MessageBox.Show($"Se produjo una exception no controlada durante el Análisis" +
                    $"\nMensaje:{exp.Message}" +
                    $"\nTipo:{exp.GetType().Name}", "Excepciones de Análisis", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            finally
            {
                VisibilityCancel = Visibility.Collapsed;
                VisibilityProgress = Visibility.Collapsed;
                IsIndeterminate = false;
                DescriptionLabelProgress = "";
                ValueProgress = 0;

                _isExecutingProcessCommand = false;
                CommandManager.InvalidateRequerySuggested();

                // Restores software-only rendering once the run ends, whether it succeeded, was
                // cancelled or failed.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }
        }

        /// <summary>
        /// Reads the token of whichever source is current, so cancel turns off after it is pressed
        /// and turns on again at the next run.
        /// </summary>
        protected virtual bool CanCancel(object obj)
        {
            return !CancelTokenGlobal.Token.IsCancellationRequested;
        }
        protected async void ExecuteCancelCommand(object obj)
        {
            // Hides the button passed as the command parameter, so it cannot be pressed twice,
            // then cancels the shared token. Both helpers complete synchronously.
            await Task.WhenAll(AvoidOperation(obj as System.Windows.Controls.Button),
                CancelTask());
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        static Task AvoidOperation(System.Windows.Controls.Button Btn)
        {
            Btn.Visibility = Visibility.Collapsed;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shared by every customer task of a run. Its token is passed to Task.Run and to the
        /// analysis use-case methods.
        /// </summary>
        private CancellationTokenSource CancelTokenGlobal = new CancellationTokenSource();
        /// <summary>
        /// Keeps the compare-and-set of ValueProgress atomic across the parallel customer tasks.
        /// </summary>
        private readonly object LockProgressObject = new object();

        private Task CancelTask()
        {
            CancelTokenGlobal.Cancel();
            return Task.CompletedTask;
        }

        protected bool CanSelChangeCommand(object obj)
        {
            // Requires a selected sale type before the concepts are reloaded for it.
            return TypeConceptList?.Any() == true && TypeConceptItem != null;
        }

        protected async void ExecuteSelChangeCommand(object c)
        {
            ConceptList = await ConceptRepository.GetConceptsCollection((DocCredito)TypeConceptItem.EnumItem);
        }

        private bool CanConceptCommand(object obj)
        {
            // Also disabled during a run, because the analysis tasks read ConceptList.
            return ConceptList?.Any() == true && !_isExecutingProcessCommand;
        }
        private void ExecuteConceptCommand(object obj)
        {
            var dialogTypeCom = new DialogSelectConceptView(this.Win, ConceptList, "Concepto");
            // The concept list is replaced only when the dialog returns true. A cancelled dialog
            // keeps the previous selection.
            if (dialogTypeCom.ShowDialog() == true)
                ConceptList = dialogTypeCom.Items;
        }

        /// <summary>
        /// Resets the shared progress counters and then starts one task per customer. The Select is
        /// lazy, so the tasks are created when Task.WhenAll enumerates it. The resulting array
        /// keeps the order of customerList.
        /// </summary>
        private Task<Entities.Domain.CustomerAnalysis[]> ProcessCPMassive(List<Entities.Domain.CustomerAnalysis> customerList, CancellationTokenSource cancellationTokenSource, DateTime initialDate, DateTime dateCompareDue, int modeOperationCalc)
        {
            CountProgress = 0;
            TotalCustomerForAnalysis = customerList.Count();
            // The checked concept Ids are joined once, so a sale type changed during the run does
            // not change the filter. For example, if Ids 3 and 7 are checked, "3,7" is passed.
            var conceptIds = string.Join(",", ConceptList.Where(x => x.IsChecked).Select(x => x.Id));

            var customerTaskList = customerList.Select((customer) => Task.Run(() => ProcessCPIndividual(customer, cancellationTokenSource, initialDate, dateCompareDue, modeOperationCalc, conceptIds), cancellationTokenSource.Token));

            return Task.WhenAll(customerTaskList);
        }
        /// <summary>
        /// Incremented by every finished customer through Interlocked and divided by
        /// TotalCustomerForAnalysis to drive the bar.
        /// </summary>
        int CountProgress;
        int TotalCustomerForAnalysis;

        /// <summary>
        /// Returns the analysis for one customer. The figure is the average of the per-document
        /// values weighted by each document group's Total.
        /// </summary>
        private async Task<Entities.Domain.CustomerAnalysis> ProcessCPIndividual(Entities.Domain.CustomerAnalysis customer, CancellationTokenSource cancellationTokenSource, DateTime initialDate, DateTime dateCompareDue, int modeOperationCalc, string conceptIds)
        {
            try
            {
                var remainingBalance = ValueLimitRemanente;
                var processCPAnalysis = new UseProcessCPAnalysis();

                // Each task creates its own repository instance rather than sharing one across
                // threads.
                var _analisClienteRepository = new AnalisClienteRepository();

                var firstDocForCustomer = await _analisClienteRepository.GetCustomerFirsDocument(customer.Id);

                DateTime dateForRepo = default;
                switch (modeOperationCalc)
                {
                    case 1: dateForRepo = firstDocForCustomer; break;
                    // Mode 2 never starts before the customer's first document. When the first
                    // document is older than InitialDate, the later InitialDate is used.
                    case 2: dateForRepo = firstDocForCustomer < initialDate ? initialDate : firstDocForCustomer; break;
                    default: dateForRepo = firstDocForCustomer; break;
                }

                var docList = await _analisClienteRepository.GetDocumentAnalyzeCustomer(customer.Id, dateForRepo, conceptIds);

                var groupPayment = processCPAnalysis.GroupPaymentsByDocumentAndValidateExclusions(docList, cancellationTokenSource, dateCompareDue);

                // Each group contributes its CP times the Total of its first document, and that
                // Total is added to the denominator. An empty or null grouping yields zero sums.
                var ponderesCP_valuesDocs = groupPayment != null && groupPayment.Any() ?
                    groupPayment.Select((itemGroup) => new Tuple<double, double>(processCPAnalysis.CalculateDocumentCP(itemGroup, cancellationTokenSource, dateCompareDue, remainingBalance), itemGroup.First().Total))
                        .Aggregate(new { SumCpDocImport = (double)0, SumDocImport = (double)0 }, (acc, x) => new { SumCpDocImport = acc.SumCpDocImport + x.Item1 * x.Item2, SumDocImport = acc.SumDocImport + x.Item2 }) :
                    new { SumCpDocImport = (double)0, SumDocImport = (double)0 };

                // Example: CP values 10 and 20 on totals 100 and 300 give (1000 + 6000) / 400 =
                // 17.5. A zero total gives a CP of 0, which avoids a division by zero.
                var cp = ponderesCP_valuesDocs.SumDocImport != default ? ponderesCP_valuesDocs.SumCpDocImport / ponderesCP_valuesDocs.SumDocImport : default;

                var AnaliCustomerResult = processCPAnalysis.GetCustomerAnalysisByIntegrateInfo(docList, cp, dateCompareDue, customer, dateForRepo);

                //Incremento controlado para avoid errores por multithread
                lock (LockProgressObject)
                {
                    var lockCountCustomer = Interlocked.Increment(ref CountProgress);
                    // Example: the 2nd of 3 customers gives 0.67. The comparison and assignment
                    // happen under the lock.
                    var progressBarValue = Math.Round(((double)lockCountCustomer / (double)TotalCustomerForAnalysis), 2, MidpointRounding.AwayFromZero);
                    if (ValueProgress != progressBarValue)
                        ValueProgress = progressBarValue;
                }

                return await Task.FromResult(AnaliCustomerResult);
            }
            catch (Exception exp)
            {
                // Returning a faulted task passes the original exception up through Task.WhenAll
                // to ExecuteProcessCommand.
                return await Task.FromException<Entities.Domain.CustomerAnalysis>(exp);
            }
        }
    }

    /// <summary>
    /// Lógica de interacción para CustomerAnalysisGroupAssistanceDialogView.xaml: modal assistant
    /// that analyses and saves the payment behaviour of the customers listed in the general
    /// customer analysis.
    /// </summary>
    public partial class CustomerAnalysisGroupAssistanceDialogView : Window
    {
        internal CustomerAnalysisGroupAssistanceDialogView(Window owner, List<Entities.Domain.CustomerAnalysis> customerList)
        {
            this.TryToAssignOwner(owner);
            InitializeComponent();
            DataContext = new CustomerAnalysisGroupAssistanceDialogViewModel(customerList, this);
        }

        /// <summary>
        /// A new sale type reloads the concepts offered by the concept dialog.
        /// </summary>
        private void ComboBoxTypeConcept_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is CustomerAnalysisGroupAssistanceDialogViewModel vm && vm.SelectChangedCommand.CanExecute(null))
                vm.SelectChangedCommand.Execute(null);
        }
    }
}
