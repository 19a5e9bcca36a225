/*
 * Base view model for the utility reports whose rows derive from Amount. As soon as it is
 * constructed it loads the document models, the concepts of the first model and three
 * classification sets, and exposes them for binding with the report dates. The grid work belongs
 * to SelectedViewModel, which receives cancel, export, the emptiness check and the rendered list.
 * Export shows a dialog, stops if the target file is open, deletes an older file, waits for the
 * grid to write the workbook and then opens it, showing the cancel button only meanwhile. Dispose
 * releases the grid view model and clears the loaded data.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tablero_Comercial.Core;
using Tablero_Comercial.Core.Commands;
using Tablero_Comercial.Data.Interfaces;
using Tablero_Comercial.Data.Repositories;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.UI.BaseReport;
using Tablero_Comercial.UI.Dialogs.SelectConcept;
using Tablero_Comercial.UI.Dialogs.SelectExport;
using Tablero_Comercial.UI.Dialogs.SelectSorter;
using Tablero_Comercial.UI.Main;
using Tablero_Comercial.UI.Report8020;

namespace Tablero_Comercial.Domain.ViewModelsBase
{
    /// <summary>
    /// Its export members delegate to SelectedViewModel and ViewModelFather, so both must be set
    /// before those members are used.
    /// </summary>
    internal abstract class UtilityViewModelBase<T> : ViewModelBase, IBaseReportExport<T>, IBaseReportExport, IDisposable where T : Amount
    {
        protected readonly ICompanyRepository CompanyRepository;
        protected readonly IConceptRepository ConceptRepository;
        protected readonly IClassificationRepository ClassificationRepository;

        /// <summary>
        /// Lock objects for derived classes; no member of this base locks on them.
        /// </summary>
        protected readonly object controlGraphing = new object();
        protected readonly object controlCalculate = new object();

        protected TypeReport TypeReportForFilter;

        public bool IsExecutingGraphing { get; protected set; }
        public bool IsExecutingCalculate { get; protected set; }

        public abstract FilterReport GetFilter();
        public abstract bool CanGraficar();
        public abstract void ExecuteGraficar();

        /// <summary>
        /// Disposes SelectedViewModel once, since it is nulled afterwards. The lists and
        /// classifications are cleared through their setters, which raises PropertyChanged for
        /// each. A second call finds SelectedViewModel null and only repeats the clearing and the
        /// collection.
        /// </summary>
        public override void Dispose()
        {
            // Liberar objetos administrados

            if (SelectedViewModel != null)
            {
                SelectedViewModel.Dispose();
                SelectedViewModel = null; // Anulamos la referencia después de liberar los recursos
            }

            ModelDocumentItem = null;
            ModelDocumentList = null;
            ClassificationAgent = null;
            ClassificationCustomer = null;
            ClassificationProduct = null;
            // Llamar al recolector de basura para liberar recursos no administrados
            GC.Collect(GC.MaxGeneration);
            // Desactivar el finalizador para evitar una doble liberación de recursos
            GC.SuppressFinalize(this);
        }

        #region Propierties
        private DgvUtilityViewModelBase<T> _SelectedViewModel;
        private Visibility _isCancelVisibility;
        private DateTime _initialDate, _finalDate;
        private ModelDocument _modelDocumentItem;
        private List<ModelDocument> _modelDocumentList;
        private Classification _classificationAgent;
        private Classification _classificationProduct;
        private Classification _ClassificationCustomer;

        /// <summary>
        /// Replaced as a whole when the model changes and when the concept dialog is accepted.
        /// </summary>
        public List<SelectItem> ConceptList { get; set; }
        public bool ExportPermission8020 { get; set; }
        /// <summary>
        /// ViewModel de la ventana donde se renderiza la utilería (BaseReport)
        /// </summary>
        public BaseReportViewModel ViewModelFather { get; set; }

        /// <summary>
        /// Contratipo Instanciado del tipo de ReportUtility
        /// </summary>
        public DgvUtilityViewModelBase<T> SelectedViewModel
        {
            get => _SelectedViewModel;
            set
            {
                _SelectedViewModel = value;
                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }

        /// <summary>
        /// Also the state behind CanCancel: the cancel command is enabled only while this is
        /// Visible.
        /// </summary>
        public Visibility IsCancelVisibility
        {
            get => _isCancelVisibility;
            set
            {
                _isCancelVisibility = value;
                OnPropertyChanged(nameof(IsCancelVisibility));
            }
        }

        /// <summary>
        /// Raises PropertyChanged even when the value is unchanged.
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

        public ModelDocument ModelDocumentItem
        {
            get => _modelDocumentItem;
            set
            {
                _modelDocumentItem = value;
                OnPropertyChanged(nameof(ModelDocumentItem));
            }
        }

        public List<ModelDocument> ModelDocumentList
        {
            get => _modelDocumentList;
            set
            {
                _modelDocumentList = value;
                OnPropertyChanged(nameof(ModelDocumentList));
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
            get => _ClassificationCustomer;
            set
            {
                _ClassificationCustomer = value;
                OnPropertyChanged(nameof(ClassificationCustomer));
            }
        }

        public ICommand ConceptCommand { get; protected set; }
        public ICommand CalculateCommand { get; protected set; }
        public ICommand SelectChangedCommand { get; protected set; }
        public ICommand CancelCommand { get; protected set; }
        public ICommand MoveFocusNextCommand { get; protected set; }

        #endregion
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        protected UtilityViewModelBase()
        {
            //Variables de inicialización en la clase base
            _isCancelVisibility = Visibility.Collapsed;
            // Defaults to the current month. On 10 December the start is 1 December and the end is
            // 1 January minus a day, which is 31 December of the same year.
            _initialDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime LastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1);
            _finalDate = LastMonth.AddDays(-1);
            CompanyRepository = new CompanyRepository();
            ConceptRepository = new ConceptRepository();

            // Agent and product start as empty classifications until loading ends, while
            // ClassificationCustomer stays null until GetClassificationCustomer sets it.
            ClassificationAgent = new Classification();
            ClassificationProduct = new Classification();

            ClassificationRepository = new ClassificationRepository();

            // Only this command is created here; the other commands stay null until a derived
            // class assigns them.
            MoveFocusNextCommand = new RelayCommand<object>(ExecuteMoveFocusNextCommand);

            // Must follow the repository assignments, because it uses them. The call returns at
            // its first unfinished await, so the derived constructors can run while loading is
            // still in progress.
            InitializeAsync();
        }

        /// <summary>
        /// A failure is logged and shown, as in the Excel export, because an async void method has
        /// no caller to receive it.
        /// </summary>
        private async void InitializeAsync()
        {
            try
            {
                // FirstOrDefault leaves ModelDocumentItem null when no models are returned, which
                // disables the calculate, model-change and concept commands. A null list throws
                // instead, and the catch below handles it.
                ModelDocumentList = await CompanyRepository.GetModelDocuments();
                ModelDocumentItem = ModelDocumentList.FirstOrDefault();
                ConceptList = await ConceptRepository.GetConceptsByModel(ModelDocumentItem);

                // The three loads run concurrently on the same repository instance; each one still
                // makes its own calls one after another.
                await Task.WhenAll(GetClassificationAgent(), GetClassificationProducto(), GetClassificationCustomer());
            }
            catch (Exception ex)
            {
                // The error is logged before the message box blocks.
                Configuracion.GuardarError($"{ex}");
                MessageBox.Show("No se podrán cargar los modelos, conceptos y clasificaciones del reporte \n" +
                 ex.Message, "Error en carga del reporte", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected virtual void ExecuteMoveFocusNextCommand(object obj)
        {
            // Parameters that are not a FrameworkElement are ignored.
            if (obj is FrameworkElement elem) elem.Focus();
        }

        protected virtual bool CanCalculate(object obj)
        {
            return ModelDocumentItem != null;
        }

        protected virtual bool CanCancel(object obj)
        {
            return IsCancelVisibility == Visibility.Visible;
        }

        protected virtual bool CanSelChange(object obj)
        {
            // Requires a non-empty model list and a chosen model; a null list counts as empty.
            if (ModelDocumentList?.Count > 0 && ModelDocumentItem != null)
                return true;
            return false;
        }

        protected virtual bool CanConcept(object obj)
        {
            return ModelDocumentItem != null && ConceptList != null;
        }

        /// <summary>
        /// Reloads the concepts of the newly chosen model, discarding any selection made in the
        /// concept dialog.
        /// </summary>
        protected async void ExecuteSelChangeCommand(object c)
        {
            ConceptList = await ConceptRepository.GetConceptsByModel(ModelDocumentItem);
        }

        protected void ExecuteConceptCommand(object c)
        {
            // Modal dialog owned by the main window and filled with the current concept list.
            DialogSelectConceptView conceptView = new DialogSelectConceptView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ConceptList, "Concepto");

            // Only an accepted dialog replaces the list; closing it keeps the previous concepts.
            if (conceptView.ShowDialog().Value)
            {
                ConceptList = conceptView.Items;
            }
        }

        protected void ExecuteCancelCommand(object c)
        {
            // Forwards cancellation to the grid view model; does nothing when none is selected.
            SelectedViewModel?.CancelGlobalToken();
        }

        public async Task ExecuteExportExcelAsync()
        {
            try
            {
                // The dialog receives the exports this utility provides and the report dates.
                DialogSelectExportView SelectExport = new DialogSelectExportView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), GetListExports(), InitialDate, FinalDate);

                // Both the dialog result and its Status must be true; otherwise nothing is
                // written.
                if (SelectExport.ShowDialog().Value && SelectExport.Status)
                {
                    IsCancelVisibility = Visibility.Visible;
                    //Valida que el archivo no esté abierto sy lo remueve
                    if (File.Exists(SelectExport.FileName))
                    {
                        // An open file cannot be replaced, so the export stops here. The cancel
                        // button is hidden before returning.
                        if (ArchivoAbierto(new FileInfo(SelectExport.FileName)))
                        {
                            IsCancelVisibility = Visibility.Collapsed;
                            MessageBox.Show("No se puede generar Documento Excel de exportación, el Archivo se encuentra Abierto y no puede ser remplazado", "Excel", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        // After this, any file at that path is the one the grid writes.
                        File.Delete(SelectExport.FileName);
                    }
                    // Awaited, so the file is opened only after the grid finishes writing it
                    // without an exception.
                    await SelectedViewModel.ExecuteExportExcel(SelectExport.SelectModeExport, SelectExport.FileName);

                    // Opens the written file with the program the shell associates with it.
                    System.Diagnostics.Process.Start(SelectExport.FileName);
                }
                // Reached both after an export and when the dialog is declined.
                IsCancelVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                // A failure in the dialog, the file handling or the export hides the cancel button
                // and is logged and shown; it does not propagate to the caller.
                IsCancelVisibility = Visibility.Collapsed;

                Configuracion.GuardarError($"{ex}");
                MessageBox.Show("No se podrá concluir la generación del reporte, Excepción lanzada en excel, intente de nuevo \n" +
                 ex.Message, "Error en generación de excel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Devuelve los datos de la utilería que se agregarán a la estructura de exportación
        /// </summary>
        /// <returns></returns>
        protected abstract List<Export> GetListExports();

        #region Metodos Clasificador
        /// <summary>
        /// The ranges 1-6, 25-30 and 7-12 match the agent, product and customer constants in
        /// UtilitiesForClassifiers.
        /// </summary>
        protected async Task GetClassificationAgent()
        {
            ClassificationAgent = await GetClassificationAsync(1, 6);
        }

        protected async Task GetClassificationProducto()
        {
            ClassificationProduct = await GetClassificationAsync(25, 30);
        }

        protected async Task GetClassificationCustomer()
        {
            ClassificationCustomer = await GetClassificationAsync(7, 12);
        }

        /// <summary>
        /// Opens the classifier selector on the current customer classification and replaces it
        /// only when the dialog is accepted; ExecuteProductClaCommand does the same for products.
        /// </summary>
        protected void ExecuteClientClaCommand(object c)
        {
            SelectSorterView viewSelectCla = new SelectSorterView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ClassificationCustomer);

            if (viewSelectCla.ShowDialog().Value)
            {
                ClassificationCustomer = viewSelectCla.ClassificationResponse;
            }
        }

        protected void ExecuteProductClaCommand(object c)
        {
            SelectSorterView viewSelectCla = new SelectSorterView(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), ClassificationProduct);

            if (viewSelectCla.ShowDialog().Value)
            {
                ClassificationProduct = viewSelectCla.ClassificationResponse;
            }
        }

        /// <summary>
        /// Same sequential fill as in Doc_Prod_ViewModelBase: slot 0 holds number min, and a
        /// six-number range needs six array slots.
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
        #endregion

        public void ExecuteReport8020(IBaseReportExport instance)
        {
            // Modal window owned by the main window; it receives the instance passed in, which
            // need not be this one.
            Report8020View report8020 = new Report8020View(RuntimeEnvironment.GetValidWindowForOwner<MainView>(), instance);
            report8020.ShowDialog();
        }

        /// <summary>
        /// Requires SelectedViewModel to be set; a null one throws NullReferenceException.
        /// </summary>
        public bool DgvIsEmptyOrNull() => SelectedViewModel.DgvIsEmptyOrNull();

        /// <summary>
        /// Converts the parent window's TotalNeto to double; requires ViewModelFather to be set.
        /// </summary>
        public double GetTotalSalesAmount() => (double)ViewModelFather.TotalNeto;

        /// <summary>
        /// Returns the grid view model's list itself; no copy is made here.
        /// </summary>
        public List<T> GetListRendered() => SelectedViewModel.DgvUtilityList;
    }
}
