/*
 * Holds the shared state of the document and product report screens: bindable progress,
 * cancel-button visibility, a date range that starts on the current month, and four classification
 * sets that the Initialiced methods read in six-number ranges. The constructor creates one
 * CancellationTokenSource. The cancel handler hides the pressed button, cancels that source and
 * asks WPF to requery commands, after which CanCancel reports false. Derived classes supply
 * LoadAsync, may override the report hooks, and use the helpers for progress ratios, Excel column
 * letters and the columns a query code needs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Tablero_Comercial.Core;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.AuxiliarContentDialogs.ContentConcept;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Main;

namespace Tablero_Comercial.Domain.ViewModelsBase
{
    internal abstract class Doc_Prod_ViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Excel interop objects kept for derived classes; no member of this base opens, uses or
        /// releases them.
        /// </summary>
        protected global::Microsoft.Office.Interop.Excel.Application app;
        protected global::Microsoft.Office.Interop.Excel.Workbook wb;
        protected global::Microsoft.Office.Interop.Excel.Worksheet ws;

        protected readonly IProductRepository ProductRepository;
        protected readonly IClassificationRepository ClassificationRepository;
        /// <summary>
        /// Shared by the cancel handler and CanCancel. Once cancelled, CanCancel stays false until
        /// this field is given a new source.
        /// </summary>
        protected CancellationTokenSource CancelTokenGlobal;


        protected bool TextChangedInducted;

        private System.Windows.Visibility _IsCancelVisibility;
        private Classification _classificationProduct;
        private Classification _classificationCustomer;
        private Classification _classificationSupplier;
        private Classification _classificationAgent;
        private string _DescriptionLabelProgress;
        private System.Windows.Visibility _VisibilityProgress;
        private bool _IsIndeterminate;
        private double _ValueProgress = 0;
        private DateTime _initialDate, _finalDate;

        /// <summary>
        /// Settable from outside but readable only by this class and derived ones.
        /// </summary>
        public Window WinTeam { protected get; set; }

        public System.Windows.Visibility IsCancelVisibility
        {
            get => _IsCancelVisibility;
            set
            {
                _IsCancelVisibility = value;
                OnPropertyChanged(nameof(IsCancelVisibility));
            }
        }

        public Classification ClassificationProduct
        {
            get => _classificationProduct;
            set
            {
                _classificationProduct = value;
                OnPropertyChanged(nameof(ClassificationProduct));
            }
        }

        public Classification ClassificationCustomer
        {
            get => _classificationCustomer;
            set
            {
                _classificationCustomer = value;
                OnPropertyChanged(nameof(ClassificationCustomer));
            }
        }

        public Classification ClassificationSupplier
        {
            get => _classificationSupplier;
            set
            {
                _classificationSupplier = value;
                OnPropertyChanged(nameof(ClassificationSupplier));
            }
        }

        public Classification ClassificationAgent
        {
            get => _classificationAgent;
            set
            {
                _classificationAgent = value;
                OnPropertyChanged(nameof(ClassificationAgent));
            }
        }

        public string DescriptionLabelProgress
        {
            get => _DescriptionLabelProgress;
            set
            {
                _DescriptionLabelProgress = value;
                OnPropertyChanged(nameof(DescriptionLabelProgress));
            }
        }

        public System.Windows.Visibility VisibilityProgress
        {
            get => _VisibilityProgress;
            set
            {
                _VisibilityProgress = value;
                OnPropertyChanged(nameof(VisibilityProgress));
            }
        }

        public bool IsIndeterminate
        {
            get => _IsIndeterminate;
            set
            {
                _IsIndeterminate = value;
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        public double ValueProgress
        {
            get => _ValueProgress;
            set
            {
                _ValueProgress = value;
                OnPropertyChanged(nameof(ValueProgress));
            }
        }

        /// <summary>
        /// Raises PropertyChanged even when the value is unchanged, so bound controls refresh on
        /// every assignment.
        /// </summary>
        public DateTime InitialDate
        {
            get => _initialDate;
            set
            {
                if (_initialDate != value)
                {
                    _initialDate = value;
                }
                OnPropertyChanged(nameof(InitialDate));
            }
        }

        public DateTime FinalDate
        {
            get => _finalDate;
            set
            {
                if (_finalDate != value)
                {
                    _finalDate = value;
                }
                OnPropertyChanged(nameof(FinalDate));
            }
        }

        public ICommand ExeReportCommand { get; protected set; }
        public ICommand TextChangedCommand { get; protected set; }
        public ICommand DownCommand { get; protected set; }
        public ICommand F3Command { get; protected set; }
        public ICommand SelectDgvCommand { get; protected set; }
        public ICommand EnterCommand { get; protected set; }
        public ICommand CancelCommand { get; protected set; }

        /// <summary>
        /// True only while a source exists and its token is not cancelled. With a null source both
        /// comparisons see null and fail, so the command is disabled.
        /// </summary>
        protected virtual bool CanCancel(object obj)
        {
            return CancelTokenGlobal?.Token.CanBeCanceled == true && CancelTokenGlobal?.Token.IsCancellationRequested == false;
        }

        /// <summary>
        /// Expects the cancel Button as parameter and hides it, cancels the shared source, then has
        /// WPF re-run the CanExecute checks so CanCancel now disables the command.
        /// </summary>
        protected async void ExecuteCancelCommand(object obj)
        {
            await Task.WhenAll(CancelValueProgress(obj as Button), CancelCancellationToken());
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// These ranges match the constants in UtilitiesForClassifiers: product 25-30, customer
        /// 7-12, supplier 13-18, agent 1-6.
        /// </summary>
        protected async Task InitialicedClassificationProducto() => ClassificationProduct = await GetClassificationAsync(25, 30);
        protected async Task InitialicedClassificationCustomer() => ClassificationCustomer = await GetClassificationAsync(7, 12);
        protected async Task InitialicedClassificationSupplier() => ClassificationSupplier = await GetClassificationAsync(13, 18);
        protected async Task InitialicedClassificationAgent() => ClassificationAgent = await GetClassificationAsync(1, 6);

        /// <summary>
        /// Awaits the name and then the values for each number in turn, so a six-number range costs
        /// twelve sequential repository calls. Slot indexes start at 0, so the array needs max -
        /// min + 1 entries.
        /// </summary>
        private async Task<Classification> GetClassificationAsync(int min, int max)
        {
            Classification classification = new Classification();
            int index = 0;
            for (int i = min; i <= max; i++)
            {
                classification.ArrayOfClassifier[(index)] = new Classifier { Name = await ClassificationRepository.GetNameClassification(i), ValuesNotSelect = await ClassificationRepository.GetValuesClasification(i), ValuesSelect = new List<ClassificationValue>() };
                index++;
            }
            return classification;
        }

        /// <summary>
        /// Cancels the shared source directly. The constructor creates it, so it is set unless a
        /// derived class assigns null.
        /// </summary>
        internal void CancelGlobalToken() => CancelTokenGlobal.Cancel();

        /// <summary>
        /// Stores a 0-to-1 ratio, not a percent: 50 of 200 gives 0.25. Because this is double
        /// division, a MaxValue of 0 gives Infinity, or NaN when CurrentCount is also 0, instead of
        /// throwing. It returns a completed task so callers can await it alongside other tasks.
        /// </summary>
        protected Task SetValueProgress(double CurrentCount, double MaxValue)
        {
            ValueProgress = CurrentCount / MaxValue;
            return Task.CompletedTask;
        }

        protected void CalculateAndSetValueProgress(double CurrentCount, double MaxValue) => ValueProgress = CurrentCount / MaxValue;

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26. For 28, modulo 1 gives
        /// 'B' and dividend becomes 1; then modulo 0 gives 'A', so the result is "AB". 26 gives
        /// "Z". Zero or a negative number returns an empty string.
        /// </summary>
        protected string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = string.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo) + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Maps a query code to the extra columns it needs. The listed codes are sums of 4 (agent),
        /// 8 (product) and 16 (utility), and 9, 17 and 25 are accepted as well; for example, 20
        /// sets agent and utility. Any other value, such as 0 or 5, matches no case and requires
        /// nothing. The tuple comes back in the order agent, product, utility, not in the order of
        /// the local declarations.
        /// </summary>
        protected (bool InitIdAgent, bool InitIdProduct, bool InitUtility) ControllerOfColumnsRequires(int ExistenceControl)
        {
            bool requiresInitUtility = false, requiresIdAgent = false, requiresIdProduct = false;

            switch (ExistenceControl)
            {
                case 4: //Consulta Sólo por Clasificador de Agente
                    requiresIdAgent = true;
                    break;
                case 8:
                case 9: //Consulta Sólo por Clasificador de Producto
                    requiresIdProduct = true;
                    break;
                case 12: //Consulta por Clasificador de Agente y Producto
                    requiresIdAgent = true;
                    requiresIdProduct = true;
                    break;
                case 16:
                case 17: //Consulta Sólo por Utilería de Agente
                    requiresInitUtility = true;
                    break;
                case 20: //Consulta por Clasificador de Agente y Utilería
                    requiresInitUtility = true;
                    requiresIdAgent = true;
                    break;
                case 24:
                case 25: //Consulta por Clasificador de Producto y Utilería
                    requiresInitUtility = true;
                    requiresIdProduct = true;
                    break;
                case 28: //Consulta por Clasificador de Producto, Agente y Utilería
                    requiresInitUtility = true;
                    requiresIdAgent = true;
                    requiresIdProduct = true;
                    break;
                    //No se incluyó las consultas fuera de los límites de configuración para que caiga por defecto
            }

            return (requiresIdAgent, requiresIdProduct, requiresInitUtility);
        }

        /// <summary>
        /// Hides the button and returns a completed task so it can be awaited alongside
        /// CancelCancellationToken.
        /// </summary>
        internal static Task CancelValueProgress(Button Btn)
        {
            Btn.Visibility = System.Windows.Visibility.Collapsed;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Null-safe cancel of the shared source, returned as a completed task for Task.WhenAll.
        /// </summary>
        private Task CancelCancellationToken()
        {
            CancelTokenGlobal?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Derived field initializers have already run when this body starts, but the repositories
        /// below are not set yet, so those initializers must not use them.
        /// </summary>
        protected Doc_Prod_ViewModelBase()
        {
            //Initialice Base Variables
            CancelTokenGlobal = new CancellationTokenSource();
            _IsCancelVisibility = System.Windows.Visibility.Collapsed;
            _DescriptionLabelProgress = string.Empty;
            _VisibilityProgress = System.Windows.Visibility.Collapsed;
            // Defaults the range to the current month. On 15 March the start is 1 March and the
            // end is 1 April minus one day, 31 March; AddMonths carries December into January of
            // the next year.
            _initialDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime LastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1);
            _finalDate = LastMonth.AddDays(-1);
            //Instance de los repositorios
            ProductRepository = new ProductRepository();
            ClassificationRepository = new ClassificationRepository();
        }

        protected abstract void LoadAsync();

        /// <summary>
        /// Returns false, so the report command stays disabled unless a derived class overrides
        /// this.
        /// </summary>
        protected virtual bool CanExeReport(object param)
        {
            return false;
        }

        protected virtual void ExecuteReportCommandAsync(object param)
        {

        }
    }
}
